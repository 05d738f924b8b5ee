using CommApiInterop;
using Win7UI.Infrastructure;

namespace Prism.Modules.File
{
    /// <summary>
    /// ™›Ødb[
    /// </summary>
    public interface IFileProfileService
    {
        /// <summary>
        /// FTPÒ□þØÁ
        /// </summary>
        event ProfilePropertyChanged OnFtpStatusChanged;

        /// <summary>
        /// ٳ¢¹°ëÒ□þØÁ
        /// </summary>
        event ProfilePropertyChanged OnFileStatusChanged;

        /// <summary>
        /// ٳÒ□õØÁ
        /// </summary>
        event ProfilePropertyChanged OnPrintStatusChanged;
        /// <summary>
        /// ٳèèŸÞġžØÁ
        /// </summary>
        event ProfilePropertyChanged OnPrintingProgressChanged;

        /// <summary>
        /// FTP¢¹n²v[
        /// </summary>
        DeviceConnectionStatus FTPStatus
        { get; }

        /// <summary>
        /// ٳ¢¹°ë¢¹n²v[
        /// </summary>
        DeviceConnectionStatus FileStatus
        { get; }

        /// <summary>
        /// ٳÒ□n²v[
        /// </summary>
        DeviceConnectionStatus PrintStatus
        { get; }

        /// <summary>
        /// ÒðúŸð¼[
        /// </summary>
        int PrintingProgress
        { get; }

        /// <summary>
        /// °ë’h–[
        /// </summary>
        void Browse();

        /// <summary>
        /// °ë’д@[
        /// </summary>
        void SendFile(string fileName, CommApi.BD_ADDR addr);

        /// <summary>
        /// Ò□à³[
        /// </summary>
        void Print();

    }
}
