// Stand-in for the desktop shell's part of Process.Start on Linux. Mono 6.8's shell execute
// finds xdg-open but then gives up without running it (its ret flag is still false from the
// first attempt), so a link or document the add-in starts would never open. This sends shell
// execute to xdg-open, as Windows sends it to the default program.
using System;
using System.Diagnostics;
using HarmonyLib;

namespace BellaTro.Host
{
    internal static class ShellExecute
    {
        private static bool _installed;

        public static void Install()
        {
            if (_installed || Environment.OSVersion.Platform != PlatformID.Unix) return;
            _installed = true;
            new Harmony("BellaTro.Host.ShellExecute").Patch(
                AccessTools.Method(typeof(Process), "StartWithShellExecuteEx"),
                new HarmonyMethod(typeof(ShellExecute), nameof(Open)));
        }

        /// <summary>Runs xdg-open on the file or link instead of Mono's shell execute.</summary>
        private static bool Open(ProcessStartInfo startInfo, ref bool __result)
        {
            var opener = new ProcessStartInfo("xdg-open", "\"" + startInfo.FileName + "\" " + startInfo.Arguments) { UseShellExecute = false };
            __result = Process.Start(opener) != null;
            return false;
        }
    }
}
