/*
 * Keeps user credentials in a JSON file under the roaming AppData folder. The constructor reads
 * the whole file into an in-memory list once and fixes the server name, taken from the argument or
 * else from the registry settings. Lookups, saves and deletes only change that list. Dispose
 * writes the list back, and only if something changed, so instances are meant to be used in a
 * using block. Each time a path is looked up, files left in an older "data" folder next to the
 * assembly are moved first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using NLog;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.Login
{
    internal class CredentialsStorage : IDisposable
    {
        /// <summary>
        ///     Manages the path to the user credentials file.
        /// </summary>
        private static class CredentialsFile
        {
            private static readonly string AppDataPath =
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            private static readonly string CredentialsFileName = "credentials.json";
            private static readonly string DataName = "data";

            /// <summary>
            /// The migration runs on every call, which means once for each new storage instance.
            /// After a complete move the old folder is gone, so the check returns at once.
            /// </summary>
            public static string GetCredentialsPath()
            {
                EnsureThatTheSettingsAreInTheCorrectDirectory();

                string settingsDirectory = GetSettingsDirectory();

                return Path.Combine(settingsDirectory, CredentialsFileName);
            }

            /// <summary>
            ///     Moves the settings from the "data" location (which definitely changes between updates) to the later-created
            ///     AppData location (which probably stays the same between updates).
            /// </summary>
            private static void EnsureThatTheSettingsAreInTheCorrectDirectory()
            {
                string dataDirectory = GetDataDirectory();
                if (!Directory.Exists(dataDirectory))
                {
                    return; // Already moved or new installation => Nothing to do.
                }

                string settingsDirectory = GetSettingsDirectory();

                if (dataDirectory == settingsDirectory) // Theoretically not possible, but let's be sure anyway...
                {
                    MyLogger.Warn("DataDirectory == SettingsDirectory (" + dataDirectory + "). This should not happen!");
                    return; // Abort
                }

                // Move all files to settings directory
                foreach (string oldPath in Directory.GetFiles(dataDirectory))
                {
                    // Only top-level files are handled here. Any subfolders stay behind, and then
                    // the Directory.Delete below fails.
                    string newPath = Path.Combine(settingsDirectory, Path.GetFileName(oldPath));

                    // A file that already exists in the settings folder wins. The old copy is
                    // deleted, not moved over it.
                    if (!File.Exists(newPath))
                    {
                        try
                        {
                            // Failures are logged and the loop goes on, so one locked file does
                            // not stop the rest from moving.
                            File.Move(oldPath, newPath);
                        }
                        catch (Exception e)
                        {
                            MyLogger.Error(e, "Error while moving \"" + oldPath + "\"=>\"" + newPath + "\". " + e.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            File.Delete(oldPath);
                        }
                        catch (Exception e)
                        {
                            MyLogger.Error(e, "Error while deleting \"" + oldPath + "\". " + e.Message);
                        }
                    }
                }

                try
                {
                    // If a move or delete failed, the folder is not empty and the exception is
                    // ignored. The leftover files are tried again on the next lookup.
                    Directory.Delete(dataDirectory); // Will succeed if it is empty
                }
                catch
                {
                    // ignored
                }
            }

            private static string GetDataDirectory()
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(baseDirectory, DataName);
            }

            /// <summary>
            /// Creates the folder on each call so that the write in Dispose has somewhere to go. If
            /// creating it fails, the path is still returned, and the later write fails and is
            /// logged there.
            /// </summary>
            private static string GetSettingsDirectory()
            {
                string settingsDirectory = Path.Combine(AppDataPath, @"Fenravio BV\BellaTro.Ribbon");
                try
                {
                    Directory.CreateDirectory(settingsDirectory);
                }
                catch (Exception e)
                {
                    MyLogger.Warn(e, "Create settings directory failed \"" + settingsDirectory + "\". " + e.Message);
                }

                return settingsDirectory;
            }
        }

        private static readonly NLog.Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds every stored entry for every server after parsing. Only the current server's entry
        /// and the generic entry are ever read.
        /// </summary>
        private readonly List<UserCredentials> _allCredentials;
        /// <summary>
        /// Field initializers run before the constructor body, so the migration is done before
        /// TryReadAllText reads the file.
        /// </summary>
        private readonly string _filePath = CredentialsFile.GetCredentialsPath();
        private readonly string _serverName;

        /// <summary>
        /// Set by SaveCredentials and DeleteCredentials. Dispose writes the file only while this is
        /// true.
        /// </summary>
        private bool _needsSave;

        public CredentialsStorage(string serverName = null)
        {
            MyLogger.Trace("CredentialsStorage ctor " + serverName);

            string fileContents = TryReadAllText();

            _allCredentials = ParseToCredentialsList(fileContents);

            // A null or empty argument means the server comes from the registry settings.
            if (!string.IsNullOrEmpty(serverName))
            {
                _serverName = serverName;
            }
            else
            {
                using (var settings = new RibbonRegistrySettings())
                {
                    _serverName = settings.GetServer();
                }
            }
        }

        /// <summary>
        /// Writes all entries, each passed through Encrypt and sorted by server name, replacing the
        /// whole file. Write errors are logged and not thrown.
        /// </summary>
        public void Dispose()
        {
            if (_needsSave)
            {
                string json = JsonConvert.SerializeObject(_allCredentials.Select(x => x.Encrypt())
                    .OrderBy(x => x.ServerName));

                try
                {
                    File.WriteAllText(_filePath, json);
                }
                catch (Exception e)
                {
                    MyLogger.Error(e, "File.WriteAllText " + e.Message);
                }
            }

            // Cleared so that a second Dispose does not write the file again.
            _needsSave = false;
        }

        /// <summary>
        ///     Deletes the credentials for this server and the generic ones without a server.
        /// </summary>
        public void DeleteCredentials()
        {
            MyLogger.Trace("CredentialsStorage DeleteCredentials");

            _needsSave = true;

            // With entries for "", "A" and "B" and a current server of "A", only "B" is left.
            _allCredentials.RemoveAll(x => string.IsNullOrEmpty(x.ServerName) || x.ServerName == _serverName);
        }

        /// <summary>
        /// Returns the entry whose server name matches exactly, else the entry with an empty server
        /// name, else null.
        /// </summary>
        public UserCredentials GetCredentials()
        {
            MyLogger.Trace("CredentialsStorage GetCredentials");

            // Prefer the credentials for the host we are visiting specifically
            UserCredentials host =
                _allCredentials.FirstOrDefault(x => x.ServerName == _serverName);
            if (host == null)
            {
                // Else pick the generic credentials, those without a host at all.
                host = _allCredentials.FirstOrDefault(x => x.ServerName == "");
            }

            return host;
        }

        /// <summary>
        ///     Update the cache.
        ///     Later saved back to the file when `Dispose` is called.
        /// </summary>
        public void SaveCredentials(UserCredentials credentials)
        {
            MyLogger.Trace("CredentialsStorage SaveCredentials");

            _needsSave = true;

            // Get the entry for this specific server
            UserCredentials host = _allCredentials.FirstOrDefault(x => x.ServerName == _serverName);
            // Only the current server's entry is created or updated. The generic entry stays as it
            // is, and the ServerName of the passed object is ignored.
            if (host == null)
            {
                // A new object is stored, so later changes to the caller's object do not reach the
                // list.
                _allCredentials.Add(new UserCredentials
                {
                    Username = credentials.Username,
                    Password = credentials.Password,
                    ServerName = _serverName
                });
            }
            else
            {
                host.Username = credentials.Username;
                host.Password = credentials.Password;
            }
        }

        /// <summary>
        /// If the first character that is not whitespace is '[', the text is read as an array;
        /// otherwise it is read as one object and wrapped in a list. Any exception from parsing or
        /// Decrypt gives an empty list, so the next save writes only the new entries.
        /// </summary>
        private static List<UserCredentials> ParseToCredentialsList(string jsonText)
        {
            List<UserCredentials> parsedCredentials;
            // The file content can be empty, in which case the list is also empty
            if (string.IsNullOrEmpty(jsonText))
            {
                parsedCredentials = new List<UserCredentials>();
            }
            else
            {
                try
                {
                    // Maybe the file is a single entry, not a list, then wrap it in a list
                    UserCredentials[] list = Regex.IsMatch(jsonText, @"^\s*\[") ? JsonConvert.DeserializeObject<UserCredentials[]>(jsonText) : new[] { JsonConvert.DeserializeObject<UserCredentials>(jsonText) };
                    parsedCredentials = list.Select(x => x.Decrypt()).ToList();
                }
                catch (Exception e)
                {
                    MyLogger.Error(e, "CredentialsStorage.ParseToCredentialsList. " + e.Message);
                    parsedCredentials = new List<UserCredentials>();
                }
            }

            return parsedCredentials;
        }

        private string TryReadAllText()
        {
            try
            {
                // A missing file or any read error gives "", which parses to an empty list.
                return File.Exists(_filePath) ? File.ReadAllText(_filePath) : "";
            }
            catch
            {
                return "";
            }
        }
    }
}
