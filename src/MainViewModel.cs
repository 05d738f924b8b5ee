/*
 * Backs the File view with three commands (browse, send, print) and with status properties
 * mirrored from an IFileProfileService that it creates itself. Visibility properties hide features
 * that the local or remote side does not support. Service change events carry no arguments, so
 * each handler queues a read of the service property on the UI dispatcher, where the setter raises
 * PropertyChanged. Browse is gated in two ways. A polling timer keeps it disabled until the
 * device's FTP client is registered, and a TimerTrigger is started after each browse.
 */
using System;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Win32;
using System.Windows.Threading;
using Win7UI.Infrastructure;
using CommApiInterop.Win32;
using CommApiInterop;
using System.Timers;

namespace Prism.Modules.File
{
    public class MainViewModel : NotificationObject, IMainViewModel
    {
        private static readonly int OBEXFileTransferServiceClassID_UUID16 = 0x1106;
        private static readonly int OPPServiceClassID_UUID16 = 0x1105;
        private static readonly int BIPServiceClassID_UUID16 = 0x111b;
        private static readonly int BPPServiceClassID_UUID16 = 0x1123;
        private DelegateCommand<object> browseCommand;
        private DelegateCommand<object> sendCommand;
        private DelegateCommand<object> printCommand;
        private IFileProfileService profileService;
        private DeviceConnectionStatus ftpStatus;
        private DeviceConnectionStatus fileStatus;
        private DeviceConnectionStatus printStatus;
        private TimerTrigger ftpTrigger;
        private System.Timers.Timer timerCheckFtpClientRegistered;
        private int printingProgress;
        /// <summary>
        /// Delay given to ftpTrigger, which is started after each browse.
        /// </summary>
        private readonly double TimeOutTime = 3000; //millseconds

        public MainViewModel(IEventAggregator eventAggregator)
        {
            ftpTrigger = new TimerTrigger(TimeOutTime);
            ftpTrigger.OnTriggered += new TimerTriggered(OnTimerEvent);

            // Polls every 2000 ms and keeps running until Utils.FtpClientRegistered reports true.
            timerCheckFtpClientRegistered = new System.Timers.Timer(2000);
            timerCheckFtpClientRegistered.Elapsed += new ElapsedEventHandler(OnTimer);

            // Captured at construction, so the view model must be created while
            // Application.Current exists. All later status updates are posted to this dispatcher.
            Dispatcher = Application.Current.Dispatcher;

            // The commands are created before the service subscription because the PrintStatus
            // setter calls PrintCommand.RaiseCanExecuteChanged.
            BrowseCommand = new DelegateCommand<object>(BrowseExecute, CanBrowseExecute);
            SendCommand = new DelegateCommand<object>(SendExecute, CanSendExecute);
            PrintCommand = new DelegateCommand<object>(PrintExecute, CanPrintExecute);

            profileService = new FileProfileService();

            Initialize();

            // Another module can request a browse by publishing ViewRequestedEvent with the
            // payload onBrowse.
            eventAggregator.GetEvent<ViewRequestedEvent>().Subscribe(onBrowse);

            // The timer starts last, after BrowseCommand exists, because its handler raises that
            // command's CanExecuteChanged.
            timerCheckFtpClientRegistered.Start();
        }

        private void Initialize()
        {
            // The initial values are copied straight into the fields, so no PropertyChanged is
            // raised for them.
            ftpStatus = profileService.FTPStatus;
            fileStatus = profileService.FileStatus;
            printStatus = profileService.PrintStatus;
	        
            profileService.OnFtpStatusChanged += new ProfilePropertyChanged(OnFtpStatusChanged);
            profileService.OnFileStatusChanged += new ProfilePropertyChanged(OnFileStatusChanged);
            profileService.OnPrintStatusChanged += new ProfilePropertyChanged(OnPrintStatusChanged);
            profileService.OnPrintingProgressChanged += new ProfilePropertyChanged(OnPrintingProgressChanged);
        }

        /// <summary>
        /// Runs on a thread-pool thread because the timer has no SynchronizingObject. Once the
        /// client is registered, the timer stops and Enabled becomes false. Re-querying
        /// CanBrowseExecute then lets Browse become enabled.
        /// </summary>
        private void OnTimer(Object source, ElapsedEventArgs e)
        {
            BLUETOOTH_ADDRESS addr = new BLUETOOTH_ADDRESS();
            addr.rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);
            if (Utils.FtpClientRegistered(ref addr) == true)
            {
                timerCheckFtpClientRegistered.Stop();
                BrowseCommand.RaiseCanExecuteChanged();
            }
            return;
        }

        /// <summary>
        /// Called when ftpTrigger reports. CanBrowseExecute reads its Triggered flag, so
        /// re-querying updates the Browse button.
        /// </summary>
        private void OnTimerEvent(TimerTrigger tt)
        {
            BrowseCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Does the same as BrowseExecute, but because it comes through the event aggregator it
        /// skips CanBrowseExecute. Other payloads are ignored, and a null payload throws.
        /// </summary>
        public void onBrowse(string payload)
        {
            if (payload.Equals("onBrowse"))
            {
                profileService.Browse();
                ftpTrigger.Start();
            }
        }

        public DelegateCommand<object> BrowseCommand
        {
            get { return browseCommand; }
            set
            {
                if (value != browseCommand)
                {
                    browseCommand = value;
                    RaisePropertyChanged("BrowseCommand");
                }
            }
        }

        public DelegateCommand<object> SendCommand
        {
            get { return sendCommand; }
            set
            {
                if (value != sendCommand)
                {
                    sendCommand = value;
                    RaisePropertyChanged("SendCommand");
                }
            }
        }

        public DelegateCommand<object> PrintCommand
        {
            get { return printCommand; }
            set
            {
                if (value != printCommand)
                {
                    printCommand = value;
                    RaisePropertyChanged("PrintCommand");
                }
            }
        }

        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Collapsed only when all three features are collapsed. For example, with FTP missing but
        /// printing supported, the section stays visible.
        /// </summary>
        public Visibility FileSupported
        {
            get 
            {
                return (FtpServiceSupported == Visibility.Collapsed && SendServiceSupported == Visibility.Collapsed  && PrintServiceSupported == Visibility.Collapsed)
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility FtpServiceSupported
        {
            get 
            {
                // A feature is shown only when both the remote device (ApplicationInfo) and the
                // local side (CommData.isLocalSupport) support its service class.
                return (!ApplicationInfo.Instance.IsServiceSupport(OBEXFileTransferServiceClassID_UUID16)
                    || !CommData.isLocalSupport((ushort)OBEXFileTransferServiceClassID_UUID16))
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility SendServiceSupported
        {
            get 
            {
                // Send is shown if either OPP or BIP is supported on both sides. For example, OPP
                // on the remote side only, plus BIP on both sides, still shows it.
                return ((!ApplicationInfo.Instance.IsServiceSupport(OPPServiceClassID_UUID16) || !CommData.isLocalSupport((ushort)OPPServiceClassID_UUID16))
                       && (!ApplicationInfo.Instance.IsServiceSupport(BIPServiceClassID_UUID16) || !CommData.isLocalSupport((ushort)BIPServiceClassID_UUID16)))
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility PrintServiceSupported
        {
            get 
            {
                return (!ApplicationInfo.Instance.IsServiceSupport(BPPServiceClassID_UUID16) || !CommData.isLocalSupport((ushort)BPPServiceClassID_UUID16))
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private bool CanBrowseExecute(object param)
        {
            // Browse is disabled while the registration poll runs and while ftpTrigger reports
            // Triggered.
            return ftpTrigger.Triggered == false && timerCheckFtpClientRegistered.Enabled == false;
        }

        private void BrowseExecute(Object param)
        {
            profileService.Browse();
            ftpTrigger.Start();
        }

        private bool CanSendExecute(object param)
        {
            // Send is always enabled; SendFile itself returns silently for a missing file and
            // swallows errors.
            return true;
        }

        private void SendExecute(Object param)
        {
            var dlg = new OpenFileDialog();
            dlg.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog sends nothing.
            if (dlg.ShowDialog() == true)
                profileService.SendFile(dlg.FileName, ApplicationInfo.Instance.Address);
        }

        private bool CanPrintExecute(object param)
        {
            // Enabled in the disconnected state, where Print starts a job, and in the connected
            // state, where Print cancels it. Disabled while connecting, disconnecting or
            // unavailable.
            return PrintStatus == DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT ||
                PrintStatus == DeviceConnectionStatus.DEVCIE_STATE_CONNECTED;
        }

        private void PrintExecute(Object param)
        {
            profileService.Print();
        }

        public DeviceConnectionStatus FtpStatus
        {
            get
            {
                return ftpStatus;
            }

            set
            {
                if (value != ftpStatus)
                {
                    ftpStatus = value;
                    RaisePropertyChanged("FtpStatus");
                }
            }
        }

        public DeviceConnectionStatus FileStatus
        {
            get
            {
                return fileStatus;
            }

            set
            {
                if (value != fileStatus)
                {
                    fileStatus = value;
                    RaisePropertyChanged("FileStatus");
                }
            }
        }

        public DeviceConnectionStatus PrintStatus
        {
            get
            {
                return printStatus;
            }

            set
            {
                if (value != printStatus)
                {
                    printStatus = value;
                    RaisePropertyChanged("PrintStatus");
                    // Whether Print is enabled depends on this value, so every change re-queries
                    // the command.
                    PrintCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int PrintingProgress
        {
            get
            {
                return printingProgress;
            }

            set
            {
                if (value != printingProgress)
                {
                    printingProgress = value;
                    RaisePropertyChanged("PrintingProgress");
                }
            }
        }

        private void OnFtpStatusChanged()
        {
            // The update is queued to the dispatcher and reads FTPStatus when it runs, not when
            // the event fired. ftpTrigger is reset at once, on the calling thread.
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                FtpStatus = profileService.FTPStatus;
            }));
            ftpTrigger.Reset();
        }

        private void OnFileStatusChanged()
        {
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                FileStatus = profileService.FileStatus;
            }));
        }

        private void OnPrintStatusChanged()
        {
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                PrintStatus = profileService.PrintStatus;
            }));
        }

        private void OnPrintingProgressChanged()
        {
            // Progress is posted at Normal priority, the same as the status updates, so these
            // updates run in the order they were queued.
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                PrintingProgress = profileService.PrintingProgress;
            }));
        }
    }
}
