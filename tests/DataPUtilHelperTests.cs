/*
 * Tests the helper against a native stub library in a stubs folder and against an in-memory
 * wrapper. The assertions show that the stub's answers follow the DATAP_RUNNING and DATAP_UPDATER
 * environment variables. Tests plant the install folder as a registry value under the current-user
 * hive or the 32-bit local-machine view. xUnit builds a new class instance for each test and
 * disposes it afterwards, so Dispose clears every variable and key a test may have set.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace DataPUtilDotNetHelper.Tests
{
    public class DataPUtilHelperTests : IDisposable
    {
        /// <summary>
        /// Resolved four directories above the test output directory, so it depends on the build
        /// output layout.
        /// </summary>
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// The local-machine hive is opened on the 32-bit view, and every local-machine key these
        /// tests plant or delete goes through it.
        /// </summary>
        private static readonly RegistryKey LocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        /// <summary>
        /// A folder that holds no library, used both as a bad Init argument and as a registry value
        /// that must not load.
        /// </summary>
        private const string Empty = "/nonexistent";
        private readonly DataPUtilHelper _helper = new DataPUtilHelper(new DataPUtilWrapper());

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DATAP_RUNNING", null);
            Environment.SetEnvironmentVariable("DATAP_UPDATER", null);
            // Passing false keeps the deletion from throwing when a test planted no key.
            Registry.CurrentUser.DeleteSubKeyTree(DataPUtilHelper.CWARegistryLocation, false);
            LocalMachine.DeleteSubKeyTree(DataPUtilHelper.CWARegistryLocation, false);
        }

        private static void SetInstallFolder(RegistryKey hive, string folder)
        {
            using (RegistryKey key = hive.CreateSubKey(DataPUtilHelper.CWARegistryLocation))
            {
                key.SetValue(DataPUtilHelper.CWALaunchLocation, folder);
            }
        }

        [Fact]
        public void InitFromFolder()
        {
            Assert.True(_helper.Init(Stubs));
        }

        [Fact]
        public void InitWithoutFolderReadsTheRegistry()
        {
            SetInstallFolder(Registry.CurrentUser, Stubs);
            Environment.SetEnvironmentVariable("DATAP_RUNNING", "1");
            Assert.True(_helper.Init());
            Assert.True(_helper.DataPSdkIsDataProtectionRunning());
        }

        [Fact]
        public void IsDataProtectionRunningGivesTheNativeAnswer()
        {
            _helper.Init(Stubs);
            // The stub answers false before the variable is set and then true through the same
            // bound handler, so each call reaches the native code.
            Assert.False(_helper.DataPSdkIsDataProtectionRunning());
            Environment.SetEnvironmentVariable("DATAP_RUNNING", "1");
            Assert.True(_helper.DataPSdkIsDataProtectionRunning());
        }

        [Fact]
        public void CommunicateToUpdaterServiceGivesTheNativeAnswer()
        {
            _helper.Init(Stubs);
            Assert.False(_helper.DataPSdkCommunicateToUpdaterService());
            Environment.SetEnvironmentVariable("DATAP_UPDATER", "1");
            Assert.True(_helper.DataPSdkCommunicateToUpdaterService());
        }

        [Fact]
        public void SharedInstanceRunsOnTheRealWrapper()
        {
            // The factory hands out one shared instance, and that instance loads the real stub
            // library.
            Assert.Same(DataPUtilHelper.GetDataPUtilHelper(), DataPUtilHelper.GetDataPUtilHelper());
            Assert.True(DataPUtilHelper.GetDataPUtilHelper().Init(Stubs));
        }

        [Fact]
        public void AnswersAreFalseUntilAnInitSucceeds()
        {
            Environment.SetEnvironmentVariable("DATAP_RUNNING", "1");
            Environment.SetEnvironmentVariable("DATAP_UPDATER", "1");
            Assert.False(_helper.DataPSdkIsDataProtectionRunning());
            // No registry value is planted here and the given folder has no library, so both Init
            // forms fail and the answers stay false even though both variables are "1".
            Assert.False(_helper.Init());
            Assert.False(_helper.Init(Empty));
            Assert.False(_helper.DataPSdkIsDataProtectionRunning());
            Assert.False(_helper.DataPSdkCommunicateToUpdaterService());
        }

        [Fact]
        public void LocalMachineKeyWinsOverCurrentUser()
        {
            SetInstallFolder(LocalMachine, Stubs);
            SetInstallFolder(Registry.CurrentUser, Empty);
            Assert.True(_helper.Init());
            SetInstallFolder(Registry.CurrentUser, Stubs);
            // The local-machine key remains but loses its value, and the test expects Init to fail
            // rather than fall back to the current-user folder.
            LocalMachine.OpenSubKey(DataPUtilHelper.CWARegistryLocation, true).DeleteValue(DataPUtilHelper.CWALaunchLocation);
            Assert.False(new DataPUtilHelper(new DataPUtilWrapper()).Init());
        }

        [Fact]
        public void MissingExportFailsInitAndThrowingCallAnswersFalse()
        {
            // The fake loads any path, so these two cases differ only in which export lookup
            // returns zero.
            Assert.False(new DataPUtilHelper(new FakeWrapper { Missing = "isDataProtectionRunning" }).Init("x"));
            Assert.False(new DataPUtilHelper(new FakeWrapper { Missing = "communicateToUpdaterService" }).Init("x"));
            var helper = new DataPUtilHelper(new FakeWrapper());
            Assert.True(helper.Init("x"));
            // Every bound export throws, and the assertions expect the helper to report false
            // instead of propagating.
            Assert.False(helper.DataPSdkIsDataProtectionRunning());
            Assert.False(helper.DataPSdkCommunicateToUpdaterService());
        }

        private sealed class FakeWrapper : IDataPUtilWrapper
        {
            public string Missing;
            public IntPtr LoadLibraryImpl(string lpFileName) => new IntPtr(1);
            /// <summary>
            /// Missing is null by default, so a default fake resolves every export.
            /// </summary>
            public IntPtr GetProcAddressImpl(IntPtr hModule, string procName) => procName == Missing ? IntPtr.Zero : new IntPtr(1);
            public object GetValue(string keyName, string valueName, object defaultValue) => "";
            /// <summary>
            /// Ignores ptr and binds each type to Throw, which takes no arguments and returns bool,
            /// so the delegate type must have that shape.
            /// </summary>
            public Delegate GetDelegateForFunctionPointer(IntPtr ptr, Type t) => Delegate.CreateDelegate(t, GetType().GetMethod(nameof(Throw)));
            public static bool Throw() => throw new InvalidOperationException();
        }
    }
}
