/*
 * Supplies the running application's process identity, its module numbering and a per-user
 * settings directory that is created on first use. ApplicationInfo wraps an ApplicationProperties,
 * builds one with CreateNew when none is given, and reads ProcessName and ProcessId straight
 * through from it. CreateNew reads the current process and the application-data folder path. It
 * turns file-system failures into VeosCoreException, and other failures or an empty path into
 * InvalidOperationException. The settings directory is only built and created when
 * AssumedUserSettingsDirectory is first read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using torneTec.Veos.Libraries.VeosCore.Exceptions;
using torneTec.Veos.Libraries.VeosCore.FileSystem;

namespace torneTec.Veos.Components.ComponentFoundation.Internal
{
    internal sealed class ApplicationInfo : IApplicationInfo
    {
        private readonly ApplicationProperties properties;

        public string ApplicationVendor { get; } = "torneTec".ToLower();

        public ApplicationInfo(ApplicationProperties properties)
        {
            // A null argument builds fresh properties from the current process, so this
            // constructor can throw whatever CreateNew throws.
            this.properties = properties ?? ApplicationProperties.CreateNew();
        }

        /// <summary>
        /// The module number and name properties stay at their defaults (0 and null) until internal
        /// code assigns them.
        /// </summary>
        public byte MainModuleNumber { get; internal set; }

        public ushort SubModuleNumber { get; internal set; }

        public string ModuleName { get; internal set; }

        public string ProcessName => properties.ProcessName;

        public int ProcessId => properties.ProcessId;
    }

    internal sealed class ApplicationProperties
    {
        private readonly Lazy<IDirectoryAccess> assumedUserSettingsDirectory;

        public static ApplicationProperties CreateNew()
        {
            try {
                var process = Process.GetCurrentProcess();
                // DoNotVerify returns the path without checking that it exists, so the folder may
                // not exist yet; it is created later, when the directory is first requested.
                var userSettingsDirectory = Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify);

                // An empty or whitespace path skips the return and reaches the final throw below.
                if (!string.IsNullOrWhiteSpace(userSettingsDirectory)) {
                    return new ApplicationProperties(process, userSettingsDirectory);
                }
            }
            catch (Exception e) when (e is DirectoryNotFoundException || e is UnauthorizedAccessException || e is IOException) {
                // The original exception is kept as the inner exception, so the root cause
                // survives the wrapping.
                throw new VeosCoreException("Could not find folder for user configuration data.", e);
            }
            catch (Exception e) {
                throw new InvalidOperationException("Could not find folder for user configuration data.", e);
            }

            // This is reached only when the folder path came back empty or whitespace.
            throw new InvalidOperationException("Could not find folder for user configuration data.");
        }

        private ApplicationProperties(Process currentProcess, string userSettingsDirectory)
        {
            ProcessId = currentProcess.Id;
            // The name comes from the app domain's friendly name with its extension stripped, so
            // "Tool.exe" gives "Tool".
            ProcessName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

            // ExecutionAndPublication runs the factory at most once, even when several threads
            // read the directory at the same time.
            assumedUserSettingsDirectory = new Lazy<IDirectoryAccess>(GetAssumedUserSettingsDirectoryFactory(userSettingsDirectory), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public string ProcessName { get; }

        public int ProcessId { get; }

        public IDirectoryAccess AssumedUserSettingsDirectory => assumedUserSettingsDirectory.Value;

        private Func<IDirectoryAccess> GetAssumedUserSettingsDirectoryFactory(
            string userSettingsDirectory)
        {
            return () => {
                string companyName = "torneTec".ToLower();
                string veosName = "VEOS".ToLower();

                // Resolves to something like AppData/tornetec/veos-5.0, lowercased to keep the
                // path stable.
                var result = new DirectoryAccess(
                    Path.Combine(userSettingsDirectory,
                        companyName,
                        $"{veosName}-5.0"));

                // This runs inside the lazy factory, so the first read of
                // AssumedUserSettingsDirectory may touch the disk and throw.
                DirectoryHelper.CreateIfNotExists(result, false);
                return result;
            };
        }
    }
}
