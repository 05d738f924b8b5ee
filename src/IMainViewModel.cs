using System.Windows;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Prism.Modules.File
{
    /// <summary>
    /// What MainView binds to.
    /// </summary>
    public interface IMainViewModel
    {
        DelegateCommand<object> BrowseCommand { get; }
        DelegateCommand<object> SendCommand { get; }
        DelegateCommand<object> PrintCommand { get; }
        Visibility FileSupported { get; }
        Visibility FtpServiceSupported { get; }
        Visibility SendServiceSupported { get; }
        Visibility PrintServiceSupported { get; }
        DeviceConnectionStatus PrintStatus { get; }
        int PrintingProgress { get; }
    }
}
