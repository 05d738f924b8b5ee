/*
 * Drives the file-related Bluetooth profiles for the one device whose address ApplicationInfo
 * holds. Browsing opens an Explorer folder for that device through a registry lookup in
 * FtpService. Sending passes a file path to the tray service in a marshalled buffer. Printing goes
 * through a BppClient, whose events update PrintStatus and PrintingProgress. Each property raises
 * its parameterless event only on a real change, and subscribers read the new value back from the
 * property. The address is captured once at construction, and events for any other address are
 * ignored.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Win7UI.Infrastructure;
using CommApiInterop;
using CommApiInterop.BtTrayService;
using CommApiInterop.Win32;
using CommApiInterop.BtvSdk;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using System.Diagnostics;

namespace Prism.Modules.File
{
    public class FileProfileService : IFileProfileService
    {
        private readonly static Guid BttrayGuid = new Guid("9FA24ACB-2576-4788-8221-46F24E7603A7");
        private readonly static string ExplorerName = " ::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\::";
        /// <summary>
        /// 16-bit service class ID that the remote device must list before Browse does anything.
        /// </summary>
        private static readonly int OBEXFileTransferServiceClassID_UUID16 = 0x1106;

        /// <summary>
        /// String resource ID that LoadErrorString reads from FolderViewImpl.dll.
        /// </summary>
        private const uint IDS_SERVICE_BUSY = 105;
        /// <summary>
        /// Message sent to an already open folder window so that it comes to the front.
        /// </summary>
        private const uint WM_SET_FOREGROUND = 0x0401;
        private DeviceConnectionStatus ftpStatus;
        private DeviceConnectionStatus fileStatus;
        private DeviceConnectionStatus printStatus;
        private int printingProgress;
        private ProfilePropertyChanged onFtpStatusChanged;
        private ProfilePropertyChanged onFileStatusChanged;
        private ProfilePropertyChanged onPrintStatusChanged;
        private ProfilePropertyChanged onPrintingProgressChanged;

	    /// <summary>
	    /// Cached busy text. It stays null until LoadErrorString succeeds, so a failed load is
	    /// tried again on the next Browse.
	    /// </summary>
	    private string serviceBusy = null;
        /// <summary>
        /// Filled once in Initialize from ApplicationInfo and used for every BppClient call and the
        /// FTP folder lookup.
        /// </summary>
        private	BLUETOOTH_ADDRESS address;
        private BppClient bppClient;

        /// <summary>
        /// Each event has explicit accessors over a private delegate field, so the Fire methods can
        /// invoke that field. Handlers get no arguments and must read the matching property.
        /// </summary>
        public event ProfilePropertyChanged OnFtpStatusChanged
        {
            add { onFtpStatusChanged += value; }
            remove { onFtpStatusChanged -= value; }
        }


        public event ProfilePropertyChanged OnFileStatusChanged
        {
            add { onFileStatusChanged += value; }
            remove { onFileStatusChanged -= value; }
        }

        public event ProfilePropertyChanged OnPrintStatusChanged
        {
            add { onPrintStatusChanged += value; }
            remove { onPrintStatusChanged -= value; }
        }

        public event ProfilePropertyChanged OnPrintingProgressChanged
        {
            add { onPrintingProgressChanged += value; }
            remove { onPrintingProgressChanged -= value; }
        }

        public FileProfileService()
        {
            bppClient = new BppClient();
            Initialize();
        }

        /// <summary>
        /// The statuses start as DEVCIE_STATE_DISCONNECT through the fields, not the properties, so
        /// no change events fire during construction. The BppClient handlers are attached only
        /// after the address they filter on is set.
        /// </summary>
        private void Initialize()
        {
            address = new BLUETOOTH_ADDRESS();
            address.rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);

            ftpStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
            fileStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
            printStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;

            bppClient.OnConnectingEvent += new EventHandlerWithAddressProc(OnConnectingProfile);
            bppClient.OnConnectedEvent += new EventHandlerWithAddressProc(OnBppConnected);
            bppClient.OnDisconnectedEvent += new EventHandlerWithAddressProc(OnBppDisconnected);
            bppClient.OnAbortedEvent += new EventHandlerWithAddressProc(OnBppAborted);
            bppClient.OnCompletedEvent += new EventHandlerWithAddressProc(OnBppComplete);
            bppClient.OnPrintingProgressEvent += new EventHandlerWithParamProc(OnSenderPrinting);
        }

        public DeviceConnectionStatus FTPStatus
        {
            get
            {
                return ftpStatus;
            }

            set
            {
                if (ftpStatus != value)
                {
                    ftpStatus = value;
                    FireOnFtpStatusChanged();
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
                if (fileStatus != value)
                {
                    fileStatus = value;
                    FireOnFileStatusChanged();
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
                // OnSenderPrinting assigns the connected state on every progress event, and this
                // check turns those repeats into a single notification.
                if (printStatus != value)
                {
                    printStatus = value;
                    FireOnPrintStatusChanged();
                }
            }
        }

        private void FireOnFtpStatusChanged()
        {
            // Handlers run synchronously on the caller's thread; for print events, that is the
            // thread BppClient raises them on.
            if (onFtpStatusChanged != null)
                onFtpStatusChanged();
        }

        private void FireOnFileStatusChanged()
        {
            if (onFileStatusChanged != null)
                onFileStatusChanged();
        }

        private void FireOnPrintStatusChanged()
        {
            if (onPrintStatusChanged != null)
                onPrintStatusChanged();
        }

        private void FireOnPrintingProgressChanged()
        {
            if (onPrintingProgressChanged != null)
            {
                onPrintingProgressChanged();
            }
        }

        /// <summary>
        /// Finds FolderViewImpl.dll next to the entry assembly and maps it as a data file only, to
        /// read string IDS_SERVICE_BUSY. It frees the library before returning. Returns null if the
        /// library does not load or LoadString returns 0, meaning no string was copied.
        /// </summary>
        private string LoadErrorString()
        {
            string ex = Assembly.GetEntryAssembly().Location;
            string path = System.IO.Path.GetDirectoryName(ex);
            ex = System.IO.Path.Combine(path, "FolderViewImpl.dll");

            var rsDll = Win32.LoadLibraryEx(ex, IntPtr.Zero, LL_Flags.LOAD_LIBRARY_AS_DATAFILE);
            if (rsDll != IntPtr.Zero)
            {
                var sb = new System.Text.StringBuilder(255);
                int nRet = Win32.LoadString(rsDll, IDS_SERVICE_BUSY, sb, sb.Capacity + 1);
                Win32.FreeLibrary(rsDll);
                if (nRet != 0)
                {
                    return sb.ToString();
                }
            }
            return null;
        }

        public void Browse()
        {
            // Every exception in here is caught and discarded, including parse errors from
            // FtpService.FindFtpGuidString, so the caller gets no failure signal.
            try
            {
                // Browsing stops silently if the remote device lacks this service or no folder
                // CLSID for the device is registered.
                if (ApplicationInfo.Instance.IsServiceSupport(OBEXFileTransferServiceClassID_UUID16) == false)
                {
                    return;
                }

                string clsidStr = FtpService.FindFtpGuidString(address);
                if (clsidStr.Length == 0)
                {
                    return;
                }

                // An existing window of this class counts as a folder session already running. The
                // user is shown the busy text, and that window is brought forward instead of a
                // second one being opened.
                IntPtr h = Win32.FindWindow("SinkWindowClass_{4C81132F-729E-4C5A-B57B-B0C84007BEA5}", "");
                if (h != IntPtr.Zero)
                {
                    if (serviceBusy == null)
                        serviceBusy = LoadErrorString();

                    if (serviceBusy != null)
                        System.Windows.MessageBox.Show(serviceBusy, "FTP", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // The id that GetWindowThreadProcessId fills in is passed to
                    // AllowSetForegroundWindow, so the other window may take the foreground when
                    // it handles WM_SET_FOREGROUND.
                    uint threadId = 0;
                    Win32.GetWindowThreadProcessId(h, ref threadId);
                    Win32.AllowSetForegroundWindow(threadId);
                    Win32.SendMessage(h, WM_SET_FOREGROUND, IntPtr.Zero, IntPtr.Zero);
                }
                else
                {
                    // Explorer opens the shell path built from ExplorerName and the
                    // device-specific CLSID found in the registry.
                    string arg = FileProfileService.ExplorerName + clsidStr + " ";
                    Process.Start("explorer", arg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The addr parameter selects the target device, not the captured address field. A missing
        /// file returns without any call, and exceptions are swallowed as in Browse.
        /// </summary>
        public void SendFile(string fileName, CommApi.BD_ADDR addr)
        {
            try
            {
                if (!System.IO.File.Exists(fileName))
                {
                    return;
                }

                SHELL_FILE_INFO sfi = new SHELL_FILE_INFO();
                sfi.FileName = fileName;

                // The buffer holds a BD_ADDR followed directly by a SHELL_FILE_INFO. For example,
                // if BD_ADDR marshals to 8 bytes, the file info starts at offset 8 and buffsize is
                // 8 plus its size.
                uint buffsize = CommApi.GetSizeOf<CommApi.BD_ADDR>() + CommApi.GetSizeOf<SHELL_FILE_INFO>();
                IntPtr pBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)buffsize);
                try
                {
                    System.Runtime.InteropServices.Marshal.StructureToPtr(addr, pBuff, false);
                    System.Runtime.InteropServices.Marshal.StructureToPtr(sfi, (IntPtr)(pBuff.ToInt64() + CommApi.GetSizeOf<CommApi.BD_ADDR>()), true);
                    CommApi.BtTrayDispatcher.Invoke(FileProfileService.BttrayGuid, "COPYDATA_ID_SHELL_TRANSFER", pBuff, buffsize);
                }
                finally
                {
                    // Freed as soon as Invoke returns or throws, so the receiver must be done with
                    // the buffer by then.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pBuff);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Works as a toggle: in the disconnected state it starts a print job, and in any other
        /// state it cancels the current one. MainViewModel enables its command only in the
        /// disconnected and connected states.
        /// </summary>
        public void Print()
        {
            if (PrintStatus == DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT)
            {
                bppClient.Print(address);
            }
            else
            {
                bppClient.Cancel(address);
            }
        }

        public int PrintingProgress
        {
            get
            {
                return printingProgress;
            }

            // Private setter: only BppClient progress events change the value, and only real
            // changes fire OnPrintingProgressChanged.
            private set
            {
                if (printingProgress != value)
                {
                    printingProgress = value;
                    FireOnPrintingProgressChanged();
                }
            }
        }

        /// <summary>
        /// Compares the raw address bytes with the current device's address, so each handler below
        /// ignores events for other devices.
        /// </summary>
        private bool IsInterestingEvent(CommApi.BD_ADDR addr)
        {
            return addr.addr.SequenceEqual(ApplicationInfo.Instance.Address.addr);
        }
        /// <summary>
        /// These handlers form the print state machine: connecting leads to CONNECTING, connected
        /// to CONNECTED, completion to DISCONNECTING, and disconnect or abort back to DISCONNECT.
        /// </summary>
        private void OnConnectingProfile(CommApi.BD_ADDR addr)
        {
            if (!IsInterestingEvent(addr))
            {
                return;
            }

            PrintStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTING;
        }
        private void OnBppConnected(CommApi.BD_ADDR addr)
        {
            if (!IsInterestingEvent(addr))
            {
                return;
            }

            PrintStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTED;
        }
        private void OnBppDisconnected(CommApi.BD_ADDR addr)
        {
            if (!IsInterestingEvent(addr))
            {
                return;
            }

            PrintStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
            // Only this handler resets progress; an abort leaves the last percentage in place.
            PrintingProgress = 0;
        }
        private void OnBppAborted(CommApi.BD_ADDR addr)
        {
            if (!IsInterestingEvent(addr))
            {
                return;
            }

            PrintStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
        }
        private void OnBppComplete(CommApi.BD_ADDR addr)
        {
            if (!IsInterestingEvent(addr))
            {
                return;
            }

            PrintStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECTING;
        }
        private void OnSenderPrinting(CommApi.BD_ADDR addr, ulong curPos, ulong maxPos)
        {
            if (!IsInterestingEvent(addr))
            {
                return;
            }
            // The percentage uses integer arithmetic. For example, curPos 512 and maxPos 2048 give
            // 51200 / 2048 = 25.
            PrintingProgress = (int)(curPos * 100 / maxPos);
            // A progress event moves any state except DISCONNECT to CONNECTED, including
            // CONNECTING and DISCONNECTING. A progress event after a disconnect or abort therefore
            // leaves the state as it is.
            if (PrintStatus != DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT)
            {
                PrintStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTED;
            }
        }
    }
}
