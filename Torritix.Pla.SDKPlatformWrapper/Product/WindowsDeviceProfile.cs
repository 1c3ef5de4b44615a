/*
 * Builds a DeviceProfile for a Windows machine from several sources: a Win32 call for the user's
 * nation geo ID, WMI queries for the hardware identifiers and OS version, the current thread's UI
 * culture, and the OOBE end timestamp read from the registry. Each required WMI field has its own
 * loop that retries until the value is non-empty and throws DeviceProfileQueryException once the
 * retry limit is passed. Failures for the geo ID, the language and the OOBE date are only logged.
 * Registry reads go through RegOpenKeyEx, which lets the 64-bit view be tried before the 32-bit
 * one.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.SDKPlatformWrapper.Entites;
using Torritix.Pla.SDKPlatformWrapper.Exceptions;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

namespace Torritix.Pla.SDKPlatformWrapper.Product
{
    /// <summary>
    /// Device profile reader for the windows client
    /// </summary>
    class WindowsDeviceProfile : IDeviceProfileReader
    {
        // The geographical location that corresponds to the nation.
        private const int GEOCLASS_NATION = 16;
        /// <summary>
        /// The counter is incremented before the retry &gt; MaxRetryCount check, so each WMI loop
        /// makes up to four attempts: after the fourth failure retry is 4, which exceeds 3, and the
        /// loop throws.
        /// </summary>
        private const int MaxRetryCount = 3; // Max retry count to get valid profile information

        /// <summary>
        /// Mirrors the Win32 SYSTEMTIME layout: eight 16-bit fields in this order, 16 bytes in
        /// total, so raw registry bytes can be copied straight into it.
        /// </summary>
        private struct SYSTEMTIME
        {
            [MarshalAs(UnmanagedType.U2)]
            internal short Year;
            [MarshalAs(UnmanagedType.U2)]
            internal short Month;
            [MarshalAs(UnmanagedType.U2)]
            internal short DayOfWeek;
            [MarshalAs(UnmanagedType.U2)]
            internal short Day;
            [MarshalAs(UnmanagedType.U2)]
            internal short Hour;
            [MarshalAs(UnmanagedType.U2)]
            internal short Minute;
            [MarshalAs(UnmanagedType.U2)]
            internal short Second;
            [MarshalAs(UnmanagedType.U2)]
            internal short Milliseconds;
        };

        [DllImport("kernel32.dll")]
        static extern int GetUserGeoID(int geoId);

        /// <summary>
        /// Access rights passed as samDesired to RegOpenKeyEx; one read or write value is OR-ed
        /// with one WOW64 flag to choose the registry view.
        /// </summary>
        [Flags]
        private enum KeyAccess : uint
        {
            KeyRead = 0x20019,
            KeyWrite = 0x20006,
            KeyWow6464Key = 0x0100,
            KeyWow6432Key = 0x0200
        }

        /// <summary>
        /// Declared inside the class, this private enum hides Microsoft.Win32.RegistryView here;
        /// its only use is picking the WOW64 flag in GetKeyFromKeyName.
        /// </summary>
        private enum RegistryView
        {
            Registry64,
            Registry32
        }

        /// <summary>
        /// A return of 0 means success and the opened handle is written into phkResult; any other
        /// code makes GetKeyFromKeyName return null.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        static extern int RegOpenKeyEx(UIntPtr hkey, string lpSubKey, uint ulOptions, KeyAccess samDesired, ref IntPtr phkResult);

        /// <summary>
        /// Queries the os to provide all needed device and os information
        /// </summary>
        /// <returns></returns>
        public DeviceProfile QueryOSToGetProfile()
        {
            // Every call queries the OS again; nothing is cached between calls.
            return BuildDeviceProfile();
        }

        /// <summary>
        /// Builds the device profile object by reading the os information
        /// </summary>
        /// <returns></returns>
        private DeviceProfile BuildDeviceProfile()
        {
            // valid and retry are shared by all four WMI loops and are reset before each loop
            // starts.
            bool valid = false;
            int retry = 0;
            DeviceProfile profile = new DeviceProfile();
            profile.OsProfile = new OsProfile();

            try
            {
                // If this call throws, the failure is logged, GeoId stays null and the build
                // carries on.
                var geoId = GetUserGeoID(GEOCLASS_NATION);
                profile.OsProfile.GeoId = geoId.ToString();
            }
            catch (Exception ex)
            {
                SDKLogger.Error("An error occurred attempting to get geo ID.", ex);
            }

            // Each query object is built once and reused on every retry of its loop.
            SelectQuery queryForManufacturer = new SelectQuery("SELECT * FROM Win32_ComputerSystem");
            SelectQuery queryForSerialNumber = new SelectQuery("SELECT SerialNumber FROM Win32_BIOS");
            SelectQuery queryForServiceTag = new SelectQuery("SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct");
            SelectQuery queryForOsProfile = new SelectQuery("SELECT * FROM Win32_OperatingSystem");

            #region Manufacturer and Model
            // Repeats until both Manufacturer and Model are non-empty; if the query returns
            // several rows, the last row's values win.
            while (!valid)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(queryForManufacturer))
                    {
                        foreach (ManagementObject managementObj in searcher.Get())
                        {
                            // Get() binds the object to its WMI data before its properties are
                            // read.
                            managementObj.Get();
                            // A null property makes ToString throw; the catch logs it, and the
                            // empty check below counts the attempt as failed.
                            profile.Manufacturer = managementObj["Manufacturer"].ToString();
                            profile.Model = managementObj["Model"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    SDKLogger.Error("An error occurred attempting to read device profile settings using WMI", ex);
                }

                // Values assigned in an earlier attempt stay on the profile, so this check sees
                // whatever any attempt so far has stored.
                if (String.IsNullOrEmpty(profile.Manufacturer) || String.IsNullOrEmpty(profile.Model))
                {
                    valid = false;
                    retry++;
                }
                else
                {
                    valid = true;
                }

                // If unable to get the valid profile information, throw device profile query exception
                if (!valid && retry > MaxRetryCount)
                {
                    throw new DeviceProfileQueryException("Failed to retrieve device profile details. Manufacturer detail is null");
                }
            }
            #endregion     

            valid = false;
            retry = 0;

            #region Serial Number
            while (!valid)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(queryForSerialNumber))
                    {
                        foreach (ManagementObject managementObj in searcher.Get())
                        {
                            // A null SerialNumber property throws on ToString; the exception is
                            // logged and the attempt counts as failed.
                            profile.SerialNumber = managementObj["SerialNumber"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    SDKLogger.Error(ex);
                }

                if (String.IsNullOrEmpty(profile.SerialNumber))
                {
                    valid = false;
                    retry++;
                }
                else
                {
                    valid = true;
                }

                // If unable to get the valid profile information, throw device profile query exception
                if (!valid && retry > MaxRetryCount)
                {
                    throw new DeviceProfileQueryException("Failed to retrieve device profile detail. Device Serial number is null");
                }
            }
            #endregion

            valid = false;
            retry = 0;

            #region Service Tag
            while (!valid)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(queryForServiceTag))
                    {
                        foreach (ManagementObject managementObj in searcher.Get())
                        {
                            // A cast is used here instead of ToString, so a null IdentifyingNumber
                            // leaves ServiceTag null without throwing, and the empty check then
                            // counts the attempt as failed.
                            profile.ServiceTag = (string)managementObj["IdentifyingNumber"];
                        }
                    }
                }
                catch (Exception ex)
                {
                    SDKLogger.Error(ex);
                }

                if (String.IsNullOrEmpty(profile.ServiceTag))
                {
                    valid = false;
                    retry++;
                }
                else
                {
                    valid = true;
                }

                // If unable to get the valid profile information, throw device profile query exception
                if (!valid && retry > MaxRetryCount)
                {
                    throw new DeviceProfileQueryException("Failed to retrieve device profile details. Device service tag is null");
                }
            }
            #endregion

            valid = false;
            retry = 0;

            #region OsProfile
            while (!valid)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(queryForOsProfile))
                    {
                        foreach (ManagementObject managementObj in searcher.Get())
                        {
                            managementObj.Get();
                            // Version is assigned before the SKU, so a null OperatingSystemSKU
                            // that throws still leaves Version set, and that attempt passes the
                            // check below.
                            profile.OsProfile.OsVersion = managementObj["Version"].ToString();
                            profile.OsProfile.OSSKU = managementObj["OperatingSystemSKU"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    SDKLogger.Error("An error occurred attempting to read OS Details", ex);
                }

                // Unlike the other loops, this one passes when either Version or OSSKU is
                // non-empty; only both empty counts as a failed attempt.
                if (String.IsNullOrEmpty(profile.OsProfile.OsVersion) && String.IsNullOrEmpty(profile.OsProfile.OSSKU))
                {
                    valid = false;
                    retry++;
                }
                else
                {
                    valid = true;
                }

                // If unable to get the valid profile information, throw device profile query exception
                if (!valid && retry > MaxRetryCount)
                {
                    throw new DeviceProfileQueryException("Failed to retrieve device profile derails. Device OS detail is null");
                }
            }

            try
            {
                // Takes the calling thread's UI culture name, such as "en-US", so a caller that
                // changed CurrentUICulture changes this value; the invariant culture gives an
                // empty string.
                profile.OsProfile.OsLanguage = Thread.CurrentThread.CurrentUICulture.Name;
            }
            catch (Exception ex)
            {
                SDKLogger.Error(ex);
            }

            try
            {
                // GetOobeCompleteDate catches its own errors and returns null, so OobeDate is null
                // whenever the timestamp is missing or unreadable.
                profile.OsProfile.OobeDate = GetOobeCompleteDate();
            }
            catch (System.Exception ex)
            {
                SDKLogger.Error("Oobe date exception", ex);
            }

            return profile;
            #endregion
        }

        /// <summary>
        /// Returns OOBE complete date Encoded data
        /// </summary>
        /// <returns></returns>
        private String GetOobeCompleteDate()
        {
            // Stays null when the registry value is absent or any later step throws.
            String oobeDate = null;
            try
            {
                // The value is expected as binary data; a value of another type makes the cast
                // throw, and the catch below logs it.
                byte[] date = (byte[])GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\OOBE\Stats", "EndTimeStamp");
                if (date != null)
                {
                    SYSTEMTIME endTime = new SYSTEMTIME();
                    // Evaluates to 16. A stored value shorter than that makes Marshal.Copy throw,
                    // and only the first 16 bytes of a longer one are used.
                    int structureSize = Marshal.SizeOf(endTime);
                    // PtrToStructure reads from a pointer, so the bytes are staged in unmanaged
                    // memory, and the finally block frees that memory even when the copy fails.
                    IntPtr iPtr = Marshal.AllocHGlobal(structureSize);
                    try
                    {
                        Marshal.Copy(date, 0, iPtr, structureSize);
                        endTime = (SYSTEMTIME)Marshal.PtrToStructure(iPtr, endTime.GetType());
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(iPtr);
                    }

                    // DayOfWeek is not used. A zero or out-of-range field makes the constructor
                    // throw, which is caught below. The resulting DateTime has Kind Unspecified,
                    // and ToUniversalTime treats that as local time; at UTC+2, for example, 10:00
                    // becomes 08:00.
                    DateTime tmpOobeDateTime = new DateTime(endTime.Year, endTime.Month, endTime.Day,
                                                            endTime.Hour, endTime.Minute, endTime.Second,
                                                            endTime.Milliseconds);

                    oobeDate = tmpOobeDateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
            }
            catch (System.Exception ex)
            {
                SDKLogger.Error("Error getting OOBE Complete date", ex);
            }

            return oobeDate;
        }

        /// <summary>
        /// Tries the 64-bit view first and falls back to the 32-bit view only when that open
        /// returns null. Returns null if neither view opens or the value is absent; the using block
        /// disposes the key handle.
        /// </summary>
        private object GetValue(string key, string valueName)
        {
            try
            {
                using (var keyObj = GetKeyFromKeyName(key, RegistryView.Registry64, false) ?? GetKeyFromKeyName(key, RegistryView.Registry32, false))
                if (keyObj != null)
                {
                    return keyObj.GetValue(valueName);
                }
            }
            catch (Exception ex)
            {
                SDKLogger.Error("Error retrieving registry value", ex);
            }
            return null;
        }

        private RegistryKey GetKeyFromKeyName(string keyName, RegistryView view, bool isWritable)
        {
            if (keyName == null)
            {
                return null;
            }

            //Get the registry root from the keyName
            int index = keyName.IndexOf('\\');
            // The root is the text before the first backslash, upper-cased invariantly so it
            // matches the cases below regardless of input case; for example,
            // "hkey_local_machine\SOFTWARE\X" gives the root HKEY_LOCAL_MACHINE and the subkey
            // SOFTWARE\X.
            string root = index != -1 ? keyName.Substring(0, index).ToUpper(CultureInfo.InvariantCulture) : keyName.ToUpper(CultureInfo.InvariantCulture);

            //Get the registry root as a value
            var uiRoot = new UIntPtr();
            // Maps each named root to its predefined handle value; an unrecognised name leaves
            // uiRoot at zero, which makes the check below return null.
            switch (root)
            {
                case "HKEY_CURRENT_USER":
                    uiRoot = new UIntPtr(0x80000001u);
                    break;
                case "HKEY_LOCAL_MACHINE":
                    uiRoot = new UIntPtr(0x80000002u);
                    break;
                case "HKEY_CLASSES_ROOT":
                    uiRoot = new UIntPtr(0x80000000u);
                    break;
                case "HKEY_USERS":
                    uiRoot = new UIntPtr(0x80000003u);
                    break;
                case "HKEY_PERFORMANCE_DATA":
                    uiRoot = new UIntPtr(0x80000004u);
                    break;
                case "HKEY_CURRENT_CONFIG":
                    uiRoot = new UIntPtr(0x80000005u);
                    break;
                case "HKEY_DYN_DATA":
                    uiRoot = new UIntPtr(0x80000006u);
                    break;
            }

            if (uiRoot == UIntPtr.Zero)
            {
                return null;
            }

            //Get the sub key value that does not include the registry root
            if (index == -1 || index == keyName.Length)
            {
                // A name without any backslash has no subkey to open, so it returns null.
                return null;
            }

            string subkey = keyName.Substring(index + 1, keyName.Length - index - 1);

            //Open the prospective subkey
            IntPtr hkeySubKey = IntPtr.Zero;
            // Combines the requested access with the view flag; for example, a read of the 32-bit
            // view passes KeyRead | KeyWow6432Key.
            var dwView = (isWritable ? KeyAccess.KeyWrite : KeyAccess.KeyRead) | (view == RegistryView.Registry32 ? KeyAccess.KeyWow6432Key : KeyAccess.KeyWow6464Key);
            int result = RegOpenKeyEx(uiRoot, subkey, 0u, dwView, ref hkeySubKey);

            if (result != 0)
            {
                return null;
            }
            else
            {
                // With ownsHandle set to true, the native key is closed when the returned
                // RegistryKey is disposed, as the using block in GetValue does.
                return RegistryKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(hkeySubKey, true));
            }
        }
    }
}
