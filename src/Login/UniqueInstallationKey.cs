using System;
using NLog;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.Login
{
    internal static class UniqueInstallationKey
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Computed once per process on first access; Guid.Empty when the registry key cannot be
        /// opened.
        /// </summary>
        public static Guid Value { get; } = EnsureGuid();

        /// <summary>
        ///     Read or write the unique installation key in the registry settings.
        /// </summary>
        private static Guid EnsureGuid()
        {
            using (var settings = new RibbonRegistrySettings())
            {
                if (settings.RibbonKey == null)
                {
                    MyLogger.Warn("Could not access registry.");
                    return Guid.Empty;
                }

                // Get guid from the registry
                Guid? h = settings.GetUniqueInstallationGuid();

                // A key missing from the registry is created and saved, so later runs reuse it.
                return h ?? settings.CreateAndSaveNewUniqueInstallationGuid();
            }
        }
    }
}
