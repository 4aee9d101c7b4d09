/*
 * Supplies one GUID per installation, read from the ribbon's registry settings or created and
 * saved there when none is stored. It is computed once, when the class initializes, and is
 * Guid.Empty when the registry key is unavailable.
 */
using Microsoft.Win32;
using NLog;
using System;
using Microsoft.Win32.SafeHandles;
using BellaTro.Ribbon.Shared.Functions.Settings;

namespace BellaTro.Ribbon.Shared.Functions.Authentication
{
	internal static class UniqueInstallationKey
	{
		private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

		public static Guid Value { get; } = EnsureGuid();

		private static Guid EnsureGuid()
		{
			using (var registry = new RibbonRegistrySettings())
			{
				if (registry.RibbonKey == null)
				{
					MyLogger.Warn("Could not access registry.");
					return Guid.Empty;
				}

				var id = registry.GetUniqueInstallationGuid()
				         ?? registry.CreateAndSaveNewUniqueInstallationGuid();

				return id;
			}
		}
	}
}
