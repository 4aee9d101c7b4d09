/*
 * Checks for an MSI update, asks the user, then downloads and starts the installer.
 * RunAddinUpdater stores a new updater on the add-in module, runs the check on a pool thread and
 * chains the download step as a continuation. The check saves the found path in _updatePath before
 * returning true, and the continuation reads it afterwards, so that order is required. Dialogs are
 * shown through the add-in's dispatcher, and the continuation blocks on the download before
 * running the file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using AddinExpress.MSO;
using Nito.AsyncEx.Synchronous;
using NLog;

namespace BellaTro.Ribbon.Common
{
    internal class AddinUpdater
    {
        private static readonly string InstallationUrl = "https://updates.example/endpoints/ribbon/content/";
        private static readonly string Language = "1033";
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        private readonly AddinModule _addinModule = AddinModule.CurrentInstance;
        private readonly string _currentAddinVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        private readonly Func<DialogResult> _messageBoxFunc =
            () => MessageBox.Show("A new version for the BellaTro.Ribbon is available. Would you like to update\u00A0this\u00A0add-in?", "BellaTro Ribbon Updater", MessageBoxButtons.YesNo);

        private string _updatePath;

        public static void RunAddinUpdater(bool withNoUpdateAvailableMessage)
        {
            MyLogger.Trace($"RunAddinUpdater withNoUpdateAvailableMessage={withNoUpdateAvailableMessage}");
            AddinModule.CurrentInstance.AddinUpdater = new AddinUpdater();
            // ContinueWith runs whatever the check's outcome; CheckForMsiUpdates catches every
            // exception and returns false, so reading Result in the continuation does not throw.
            Task.Run(() => AddinModule.CurrentInstance.AddinUpdater.CheckForMsiUpdates(withNoUpdateAvailableMessage))
                .ContinueWith(AddinModule.CurrentInstance.AddinUpdater.DownloadAndRunUpdaterConditionally);
        }

        private bool CheckForMsiUpdates(bool withNoUpdateAvailableMessage)
        {
            try
            {
                var result = CheckForMsiUpdatesInternal();
                if (!string.IsNullOrEmpty(result.UpdatePath))
                {
                    MyLogger.Trace($"CheckForUpdates: Found update. {result}");
                    _updatePath = result.UpdatePath;
                    return true;
                }

                // The "up-to-date" box appears only on request and only when no path came back; a
                // failed check ends in the catch with no message.
                if (withNoUpdateAvailableMessage)
                {
                    _addinModule.Dispatcher.Invoke(() =>
                        MessageBox.Show("The BellaTro add-in is up-to-date.", "BellaTro Ribbon Updater", MessageBoxButtons.OK));
                }

                MyLogger.Trace($"CheckForUpdates: Update path is empty. {result}");
                return false;
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "Error in CheckForMsiUpdates.");
                return false;
            }
        }

        private MsiUpdateCheckResult CheckForMsiUpdatesInternal()
        {
            var updatePath = _addinModule.CheckForMSIUpdates(InstallationUrl, _currentAddinVersion, Language, out var versionInfo);
            return new MsiUpdateCheckResult(updatePath, versionInfo);
        }

        private void DownloadAndRunUpdaterConditionally(Task<bool> checkForMsiUpdatesTask)
        {
            // The prompt is shown only when an update was found; any answer but Yes ends here.
            if (!checkForMsiUpdatesTask.Result || _addinModule.Dispatcher.Invoke(_messageBoxFunc) != DialogResult.Yes)
            {
                return;
            }

            // The file name is the last segment of the update URL's path, e.g.
            // ".../content/setup.msi" gives "setup.msi", saved beside the add-in assembly.
            var fileName = Path.GetFileName(new UriBuilder(_updatePath).Path);
            var localPath = Path.Combine(GetAssemblyDirectory(), fileName);

            // A failed or partial download is not run.
            if (DownloadUpdaterAsync(localPath).WaitAndUnwrapException())
            {
                RunUpdater(localPath);
            }
        }

        private async Task<bool> DownloadUpdaterAsync(string localPath)
        {
            // Sets process-wide TLS protocols and the certificate callback before the request is
            // made.
            ServicePointManagerConfiguration.Ensure.Tls12().And.RelaxedServerCertificateValidation();
            try
            {
                using (var client = new HttpClient())
                {
                    MyLogger.Trace($"CheckForUpdates: Download \"{_updatePath}\".");

                    client.BaseAddress = new Uri(_updatePath);
                    var stream = await client.GetStreamAsync(client.BaseAddress).ConfigureAwait(false);
                    await SaveStreamToFileAsync(stream, localPath).ConfigureAwait(false);
                }
                // True only once the whole stream has been copied to disk.
                return true;
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "Error while downloading the updater.");
                return false;
            }
        }

        private static void RunUpdater(string localPath)
        {
            try
            {
                MyLogger.Trace($"CheckForUpdates: Process.Start(\"{localPath}\")");
                // Starting a non-executable file such as an MSI goes through the shell's file
                // association.
                System.Diagnostics.Process.Start(localPath);
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "Error while executing the downloaded updater.");
            }
        }

        private static string GetAssemblyDirectory()
        {
            var uri = Assembly.GetExecutingAssembly().CodeBase;
            var uriBuilder = new UriBuilder(uri);
            var path = Uri.UnescapeDataString(uriBuilder.Path);
            return Path.GetDirectoryName(path);
        }

        private static async Task SaveStreamToFileAsync(Stream stream, string localPath)
        {
            // FileMode.Create overwrites an earlier download of the same name.
            using (var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
            {
                await stream.CopyToAsync(fileStream).ConfigureAwait(false);
            }
        }

        private struct MsiUpdateCheckResult
        {
            public readonly string UpdatePath;
            private ADXClickTwiceVersionInfo _versionInfo;

            public MsiUpdateCheckResult(string updatePath, ADXClickTwiceVersionInfo versionInfo)
            {
                UpdatePath = updatePath;
                _versionInfo = versionInfo;
            }

            public override string ToString()
            {
                // Used only for the trace lines written by CheckForMsiUpdates.
                return "{VersionInfo: \"" + _versionInfo.Version + "\", UpdatePath: \"" + UpdatePath + "\"}";
            }
        }
    }
}
