/*
 * Puts native library loading, export lookup, registry reads and delegate marshalling behind an
 * interface, so the helper can be given a different implementation. DataPUtilWrapper passes each
 * call directly to kernel32, the registry API or Marshal.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DataPUtilDotNetHelper
{
    public interface IDataPUtilWrapper
    {
        IntPtr LoadLibraryImpl(string lpFileName);
        IntPtr GetProcAddressImpl(IntPtr hModule, string procName);
        object GetValue(string keyName, string valueName, object defaultValue);
        Delegate GetDelegateForFunctionPointer(IntPtr ptr, Type t);
    }

    public class DataPUtilWrapper : IDataPUtilWrapper
    {
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// GetProcAddress takes only ANSI export names, so ExactSpelling stops the runtime from
        /// probing for an A/W suffix.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        public IntPtr LoadLibraryImpl(string lpFileName)
        {
            return LoadLibrary(lpFileName);
        }
        public IntPtr GetProcAddressImpl(IntPtr hModule, string procName)
        {
            return GetProcAddress(hModule, procName);
        }

        public object GetValue(string keyName, string valueName, object defaultValue)
        {
            try
            {
                // The 32-bit view is opened, so on 64-bit Windows the key is read from the 32-bit
                // registry branch.
                RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                using (RegistryKey subKey = localMachineKey.OpenSubKey(keyName) ?? Registry.CurrentUser.OpenSubKey(keyName))
                {
                    // This returns null when neither hive has the key, and defaultValue when the
                    // key exists but the value does not.
                    return subKey?.GetValue(valueName, defaultValue);
                }
            }
            catch (Exception)
            {
                // Any exception yields an empty string rather than defaultValue.
                return "";
            }
        }

        public Delegate GetDelegateForFunctionPointer(IntPtr ptr, Type t)
        {
            return System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptr, t);
        }
    }
}
