/*
 * Binds the two native exports of the data protection library to delegates so that later calls can
 * reach the native code through them. Each step stops with false at its first failure, and this
 * call sets no handler field unless both exports resolve.
 */
using System;
using System.IO;

namespace DataPUtilDotNetHelper
{
    public sealed partial class DataPUtilHelper
    {
        /// <summary>
        /// Loads DataProtectionUtil.dll from the folder, or from the registry's install folder when
        /// none is given, and binds both exports; true only when both are bound.
        /// </summary>
        private bool DataUtilHelperInit(string path)
        {
            // An empty string counts the same as null, so passing "" also falls back to the
            // registry lookup.
            string folder = string.IsNullOrEmpty(path) ? GetInstallPath() : path;
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            // The handle is stored before the exports are looked up, so a failed lookup below
            // still leaves it set.
            _hDataPUtilHelper = _dataPUtilWrapper.LoadLibraryImpl(Path.Combine(folder, DataProtectionUtilDll));
            if (_hDataPUtilHelper == IntPtr.Zero)
            {
                return false;
            }

            IntPtr running = _dataPUtilWrapper.GetProcAddressImpl(_hDataPUtilHelper, "isDataProtectionRunning");
            IntPtr updater = _dataPUtilWrapper.GetProcAddressImpl(_hDataPUtilHelper, "communicateToUpdaterService");
            // Both exports must resolve before either delegate is bound, so the two handler fields
            // are set together or not at all.
            if (running == IntPtr.Zero || updater == IntPtr.Zero)
            {
                return false;
            }

            _ptrIsDataProtectionRunningHandler = (isDataProtectionRunningHandler)_dataPUtilWrapper.GetDelegateForFunctionPointer(
                running, typeof(isDataProtectionRunningHandler));
            _ptrCommunicateToUpdaterServiceHandler = (communicateToUpdaterServiceHandler)_dataPUtilWrapper.GetDelegateForFunctionPointer(
                updater, typeof(communicateToUpdaterServiceHandler));
            return true;
        }
    }
}
