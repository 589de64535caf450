/*
 * Calls into two native functions through delegate fields that start out null. Each query method
 * returns false when its delegate is unset or the call throws, so callers never see an exception.
 * GetDataPUtilHelper hands out one shared instance built with the default DataPUtilWrapper. The
 * public constructor accepts any IDataPUtilWrapper instead. Init passes its path on to
 * DataUtilHelperInit and returns that result.
 */
using System;
using System.Runtime.InteropServices;

namespace DataPUtilDotNetHelper
{
    public sealed partial class DataPUtilHelper
    {
        public const string CWARegistryLocation = @"Software\Obrotro\Install\ICA Client";
        public const string CWALaunchLocation = @"InstallFolder";
        public const string DataProtectionUtilDll = @"DataProtectionUtil.dll";

        private readonly IDataPUtilWrapper _dataPUtilWrapper;
        private IntPtr _hDataPUtilHelper;
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate Boolean isDataProtectionRunningHandler();
        private isDataProtectionRunningHandler _ptrIsDataProtectionRunningHandler;
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate Boolean communicateToUpdaterServiceHandler();
        private communicateToUpdaterServiceHandler _ptrCommunicateToUpdaterServiceHandler;

        private string GetInstallPath()
        {
            // A null result from the wrapper, or a value whose ToString gives null, becomes an
            // empty string, so callers never receive null.
            return _dataPUtilWrapper.GetValue(CWARegistryLocation, CWALaunchLocation, "")?.ToString() ?? "";
        }
        private static DataPUtilHelper _ClassInstance = null;
        public DataPUtilHelper(IDataPUtilWrapper dataPUtilWrapper)
        {
            _dataPUtilWrapper = dataPUtilWrapper;
        }
        private DataPUtilHelper()
        {
            _hDataPUtilHelper = IntPtr.Zero;
            _dataPUtilWrapper = new DataPUtilWrapper();
        }
        /// <summary>
        /// The shared instance is created on the first call and reused afterward. Instances made
        /// through the public constructor are separate from it.
        /// </summary>
        public static DataPUtilHelper GetDataPUtilHelper()
        {
            if (_ClassInstance == null)
            {
                _ClassInstance = new DataPUtilHelper();
            }
            return _ClassInstance;
        }

        public bool Init(string path = "")
        {
            return DataUtilHelperInit(path);
        }

        public bool DataPSdkIsDataProtectionRunning()
        {
            bool sdkResult = false;
            // The result stays false if the handler is unset. A bare catch swallows anything the
            // native call throws and leaves the result false.
            try
            {
                if (_ptrIsDataProtectionRunningHandler != null)
                {
                    sdkResult = _ptrIsDataProtectionRunningHandler();
                }
            }
            catch
            {

            }

            return sdkResult;
        }

        public bool DataPSdkCommunicateToUpdaterService()
        {
            bool sdkResult = false;
            // Follows the same pattern as DataPSdkIsDataProtectionRunning, with false for an unset
            // handler or a thrown exception.
            try
            {
                if (_ptrCommunicateToUpdaterServiceHandler != null)
                {
                    sdkResult = _ptrCommunicateToUpdaterServiceHandler();
                }
            }
            catch
            {

            }

            return sdkResult;
        }
    }
}
