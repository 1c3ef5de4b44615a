/*
 * Gives access to the device profile held by the platform client of the QueueMessageClient
 * singleton; the class also declares Win32 interop for the user geo ID and for opening registry
 * keys, with matching access flags and a SYSTEMTIME layout.
 */
using Torritix.Pla.SDKPlatformWrapper.Entites;
using System;
using System.Runtime.InteropServices;

namespace Torritix.Pla.P1.MessageClient
{
    internal class DeviceProfileHelper
    {
        private const int GEOCLASS_NATION = 16;
        private const int MaxRetryCount = 3;
        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);

        [Flags]
        private enum KeyAccess : uint
        {
            KeyRead = 0x20019,
            KeyWrite = 0x20006,
            /// <summary>
            /// The two Wow64 flags are OR-ed with a read or write mask to pick the 64-bit or 32-bit
            /// registry view.
            /// </summary>
            KeyWow6464Key = 0x0100,
            KeyWow6432Key = 0x0200,
        }

        /// <summary>
        /// Sequential layout of eight 16-bit fields mirrors the Win32 SYSTEMTIME field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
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
        }
        private enum RegistryView
        {
            Registry64 = 0,
            Registry32 = 1
        }

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a failing call.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(UIntPtr hkey, string lpSubKey, uint ulOptions, KeyAccess samDesired,
                                               ref IntPtr phkResult);

        public static DeviceProfile GetProfile()
        {
            return QueueMessageClient.GetInstance().SDKPlatformClient.GetDeviceProfile();
        }
    }
}
