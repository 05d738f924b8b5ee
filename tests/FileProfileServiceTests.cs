using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CommApiInterop;
using Prism.Modules.File;
using Win7UI.Infrastructure;
using Xunit;

namespace FileModuleTests
{
    public class FileProfileServiceTests
    {
        private static readonly CommApi.BD_ADDR Device = new CommApi.BD_ADDR { addr = new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 } };
        private static readonly CommApi.BD_ADDR OtherDevice = new CommApi.BD_ADDR { addr = new byte[] { 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB } };

        private static string[] Next(BlockingCollection<string> seen, int count)
        {
            string[] items = new string[count];
            for (int i = 0; i < count; i++)
            {
                Assert.True(seen.TryTake(out items[i], 5000), "the printer went quiet");
            }
            return items;
        }

        [Fact]
        public void PrintRunsAJobOnThePrinterAndPrintWhileConnectedCancelsIt()
        {
            ApplicationInfo.Instance.Address = Device;
            FileProfileService service = new FileProfileService();
            BlockingCollection<string> seen = new BlockingCollection<string>();
            service.OnPrintStatusChanged += () => seen.Add(service.PrintStatus.ToString());
            service.OnPrintingProgressChanged += () => seen.Add(service.PrintingProgress.ToString());

            service.Print();
            Assert.Equal(new[] { "DEVCIE_STATE_CONNECTING", "DEVCIE_STATE_CONNECTED", "25", "50", "75", "100",
                "DEVCIE_STATE_DISCONNECTING", "DEVCIE_STATE_DISCONNECT", "0" }, Next(seen, 9));

            service.Print();
            Assert.Equal(new[] { "DEVCIE_STATE_CONNECTING", "DEVCIE_STATE_CONNECTED" }, Next(seen, 2));
            service.Print();
            string last;
            do
            {
                last = Next(seen, 1)[0];
                Assert.NotEqual("DEVCIE_STATE_DISCONNECTING", last);
            } while (last != "DEVCIE_STATE_DISCONNECT");

            // The shell has moved on to another device: the job for this one changes nothing.
            ApplicationInfo.Instance.Address = OtherDevice;
            service.Print();
            Thread.Sleep(1500);
            Assert.Empty(seen);
            Assert.Equal(DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT, service.PrintStatus);
        }

        [Fact]
        public void SendFileHandsTheTrayTheDeviceAndTheFileNameOnlyForAFileThatExists()
        {
            ApplicationInfo.Instance.Address = Device;
            FileProfileService service = new FileProfileService();
            string file = Path.GetTempFileName();
            try
            {
                int before = CommApi.BtTrayDispatcher.Received.Count;
                service.SendFile(file + ".missing", Device);
                Assert.Equal(before, CommApi.BtTrayDispatcher.Received.Count);

                service.SendFile(file, Device);
                Assert.Equal(before + 1, CommApi.BtTrayDispatcher.Received.Count);
                var sent = CommApi.BtTrayDispatcher.Received.Last();
                Assert.Equal("COPYDATA_ID_SHELL_TRANSFER", sent.Item2);
                Assert.Equal(Device.addr, sent.Item3.Take(6));
                Assert.Equal(file, Encoding.Unicode.GetString(sent.Item3, 6, sent.Item3.Length - 6).Split('\0')[0]);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
