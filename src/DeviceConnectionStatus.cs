namespace Prism.Modules.File
{
    /// <summary>
    /// The converters handle every member.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        DEVCIE_STATE_CONNECTED,
        DEVCIE_STATE_DISCONNECT,
        DEVCIE_STATE_CONNECTING,
        DEVCIE_STATE_DISCONNECTING,
        DEVCIE_STATA_UNAVAILABLE,
    }
}
