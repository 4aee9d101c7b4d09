/*
 * Stores the add-in's per-user settings as values under one registry key, which each instance
 * opens, or creates if absent, when constructed. Flags are written as DWORD 0 or 1. The server
 * address falls back to DefaultServer when no custom one is stored. An installation GUID is
 * generated, saved and parsed back. Writes and GUID reads log failures instead of throwing.
 * Dispose closes the key and clears RibbonKey, so it belongs after the last read or write.
 */
using System;
using Microsoft.Win32;

namespace BellaTro.Ribbon.Settings
{
    // To change from HKCU to HKLM, replace 'Registry.CurrentUser' here with 'Registry.LocalMachine'
    internal class RibbonRegistrySettings : IDisposable
    {
        public static readonly string DefaultServer = "https://api.sheetcheck.example/";
        private const string GuidName = "";
        private static readonly NLog.Logger MyLogger = NLog.LogManager.GetCurrentClassLogger();
        // I know I shouldn't recreate every time but it is fast enough and this way the GUID will always be there
        public RegistryKey RibbonKey { get; private set; } = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Fenravio BV\BellaTro Ribbon");

        public bool AutomaticallyCheckForUpdates
        {
            // A missing value counts as 0, so the flag stays false until first set; read errors
            // are not caught here.
            get { return Convert.ToInt32(RibbonKey.GetValue("AutomaticallyCheckForUpdates") ?? 0) > 0; }
            set
            {
                try
                {
                    RibbonKey.SetValue("AutomaticallyCheckForUpdates", value ? 1 : 0, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {
                    MyLogger.Error(e, e.Message);
                }
            }
        }

        public bool SuppressWarningForm
        {
            get { return Convert.ToInt32(RibbonKey.GetValue("SuppressWarningForm") ?? 0) > 0; }
            set
            {
                try
                {
                    RibbonKey.SetValue("SuppressWarningForm", value ? 1 : 0, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {
                    MyLogger.Error(e, e.Message);
                }
            }
        }

        public void Dispose()
        {
            RibbonKey?.Close();
            RibbonKey?.Dispose();
            RibbonKey = null;
        }

        /// <summary>
        /// A failed write returns Guid.Empty, so a GUID that was never stored is not handed to the
        /// caller.
        /// </summary>
        public Guid CreateAndSaveNewUniqueInstallationGuid()
        {
            var guid = Guid.NewGuid();
            try
            {
                RibbonKey.SetValue(GuidName, guid.ToString("B"));
            }
            catch (Exception e)
            {
                MyLogger.Error(e, e.Message);
                return Guid.Empty;
            }

            return guid;
        }

        public string GetServer()
        {
            string server = null;
            try
            {
                server = RibbonKey.GetValue("CustomServer")?.ToString();
            }
            catch (Exception e)
            {
                MyLogger.Error(e, e.Message);
            }

            // An empty value, which SaveCustomServer writes for null, also yields DefaultServer.
            return string.IsNullOrEmpty(server) ? DefaultServer : server;
        }

        public Guid? GetUniqueInstallationGuid()
        {
            string guidString;
            try
            {
                guidString = RibbonKey.GetValue(GuidName, null) as string;
            }
            catch (Exception e)
            {
                MyLogger.Error(e, e.Message);
                return null;
            }

            // A non-string value becomes null through the as cast, so it returns null just like a
            // missing or unparsable one.
            if (string.IsNullOrEmpty(guidString) || !Guid.TryParse(guidString, out Guid result))
                return null;

            return result;
        }

        public bool IsDefaultServer()
        {
            // Exact string comparison, so the default address stored without its trailing slash
            // reports false.
            return GetServer() == DefaultServer;
        }

        public void SaveCustomServer(string customServer)
        {
            try
            {
                RibbonKey.SetValue("CustomServer", customServer ?? "", RegistryValueKind.String);
            }
            catch (Exception e)
            {
                MyLogger.Error(e, e.Message);
            }
        }
    }
}
