/*
 * Finds the Explorer folder CLSID that belongs to a given Bluetooth device. The static constructor
 * fixes a base CLSID. FindFtpGuidString probes sixteen consecutive CLSIDs derived from it under
 * the current user's Explorer CLSID key. It returns the first one whose BDAddr value matches the
 * device address, or an empty string.
 */
using System;
using System.Linq;
using CommApiInterop;
using CommApiInterop.BtTrayService;
using CommApiInterop.Win32;
using CommApiInterop.BtvSdk;
using Microsoft.Win32;

namespace Prism.Modules.File
{
    public class FtpService
    {
        private static RawGuid CLSID_FOLDERVIEW1;
        static FtpService()
        {
            CLSID_FOLDERVIEW1 = new RawGuid();
            uint Value1 = 0xBF16CF00;
            CLSID_FOLDERVIEW1.Data1 = (int)Value1;
            CLSID_FOLDERVIEW1.Data2 = 0x728C;
            CLSID_FOLDERVIEW1.Data3 = 0x4FC9;
            CLSID_FOLDERVIEW1.Data4 = new byte[8] { 0x98, 0xE5, 0xD0, 0xB3, 0x5B, 0x38, 0x45, 0x97 };
        }
        public static string FindFtpGuidString(CommApiInterop.Win32.BLUETOOTH_ADDRESS addr)
        {
            string findKey = "BDAddr";
            int count = 0x10;
            RegistryKey rootKey = Registry.CurrentUser;
            RawGuid clsid = CLSID_FOLDERVIEW1;
            string ExploreKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\CLSID\\";
            for (int i = 0; i < count; i++)
            {
                string findKeyGuid = CommApi.ToString(clsid);
                string rootSubKey = ExploreKeyPath + findKeyGuid;
                // Data1 is incremented after the key path is built, so the first probe uses the
                // base CLSID and the last uses Data1 plus 15.
                clsid.Data1++;

                using (RegistryKey ro = rootKey.OpenSubKey(rootSubKey, false))
                if (ro != null)
                {
                    String[] list = ro.GetValueNames();
                    // Array.Find returns null when no value is named BDAddr, so the comparison
                    // fails and the next CLSID is tried.
                    if (Array.Find(list, (obj) => { return obj == findKey; }) == findKey)
                    {
                        // The stored value is parsed as decimal and the address string as hex, so
                        // a stored 255 matches an address string of FF. Malformed text makes
                        // either parse throw.
                        ulong x = ulong.Parse(ro.GetValue(findKey).ToString());
                        string saddr = CommApi.ToString(addr);
                        ulong from = ulong.Parse(saddr, System.Globalization.NumberStyles.AllowHexSpecifier);
                        if (x == from)
                        {
                            return findKeyGuid;
                        }
                    }
                }
            }
            return "";
        }
    }
}
