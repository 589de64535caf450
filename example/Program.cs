/*
 * Initializes the shared helper, from the folder given as the first argument if there is one, then
 * prints whether that worked and both answers from the native library.
 */
using System;
using DataPUtilDotNetHelper;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            DataPUtilHelper helper = DataPUtilHelper.GetDataPUtilHelper();
            bool init = args.Length > 0 ? helper.Init(args[0]) : helper.Init();
            Console.WriteLine("Init: " + init);
            Console.WriteLine("DataPSdkIsDataProtectionRunning: " + helper.DataPSdkIsDataProtectionRunning());
            Console.WriteLine("DataPSdkCommunicateToUpdaterService: " + helper.DataPSdkCommunicateToUpdaterService());
        }
    }
}
