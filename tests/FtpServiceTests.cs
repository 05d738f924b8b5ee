using CommApiInterop;
using CommApiInterop.Win32;
using Microsoft.Win32;
using Prism.Modules.File;
using Xunit;

namespace FileModuleTests
{
    public class FtpServiceTests
    {
        private const string ExplorerClsid = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\CLSID\\";

        private static BLUETOOTH_ADDRESS Address(params byte[] addr)
        {
            return new BLUETOOTH_ADDRESS { rgBytes = CommApi.ToRaw8BloothAddress(addr) };
        }

        [Fact]
        public void FindFtpGuidStringReturnsTheProbedKeyWhoseBDAddrIsTheDevices()
        {
            string otherFolder = "{BF16CF01-728C-4FC9-98E5-D0B35B384597}";
            string deviceFolder = "{BF16CF03-728C-4FC9-98E5-D0B35B384597}";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ExplorerClsid + otherFolder))
                {
                    key.SetValue("BDAddr", 0x66778899AABBL, RegistryValueKind.QWord);
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ExplorerClsid + deviceFolder))
                {
                    key.SetValue("BDAddr", 0x001122334455L, RegistryValueKind.QWord);
                }

                Assert.Equal(deviceFolder, FtpService.FindFtpGuidString(Address(0x00, 0x11, 0x22, 0x33, 0x44, 0x55)));
                Assert.Equal("", FtpService.FindFtpGuidString(Address(0x00, 0x11, 0x22, 0x33, 0x44, 0x56)));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(ExplorerClsid + otherFolder, false);
                Registry.CurrentUser.DeleteSubKeyTree(ExplorerClsid + deviceFolder, false);
            }
        }
    }
}
