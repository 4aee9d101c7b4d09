/*
 * Sends every logger's output at Trace level and above to one daily-rolled file in a log folder
 * under local app data. The constructor creates the folder, starts moving older log files from the
 * parent folder into it on a background task, then sets up the target and rule. Folder creation
 * and the move both ignore their errors, so building the configuration does not fail on
 * file-system problems.
 */
using System;
using System.IO;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace BellaTro.Ribbon.Common
{
    internal class RalbevelLoggingConfiguration : LoggingConfiguration
    {
        private static readonly string LocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public RalbevelLoggingConfiguration()
        {
            var logDirectory = Path.Combine(LocalAppDataPath, @"Fenravio BV\BellaTro.Ribbon\log");
            try
            {
                Directory.CreateDirectory(logDirectory);
            }
            catch
            {
                // Not found/no permissions.
                // The target will try again to create the directory.
                // If that fails, it will write to Environment.CurrentDirectory.
                // https://github.com/NLog/NLog/wiki/File-target
            }

            // The move is started and not awaited, so it may still be running when logging begins.
            TryMoveOldLogFiles(logDirectory);

            // Rolls the file once a day and keeps at most nine archives, numbered into the {#}
            // slot.
            var fileTarget = new FileTarget
            {
                Layout = @"${longdate}|${level:uppercase=true}|${logger}|${message}|${stacktrace:format=DetailedFlat}",
                ArchiveFileName = Path.Combine(logDirectory, "BellaTro.Ribbon.{#}.log"),
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                ArchiveEvery = FileArchivePeriod.Day,
                FileName = Path.Combine(logDirectory, "BellaTro.Ribbon.log"),
                MaxArchiveFiles = 9
            };
            AddTarget("file", fileTarget);
            LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, fileTarget));
        }

        private static void TryMoveOldLogFiles(string logDirectory)
        {
            // Non-critical operation, therefore it can be done in the background.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var baseDirectory = Path.Combine(LocalAppDataPath, @"Fenravio BV\BellaTro.Ribbon");
                    var directoryInfo = new DirectoryInfo(baseDirectory);
                    var fileInfos = directoryInfo.GetFiles("BellaTro.Ribbon*.log");
                    // The catch lies outside the loop, so the first file that fails to move leaves
                    // the remaining ones where they are.
                    foreach (var fileInfo in fileInfos)
                    {
                        File.Move(fileInfo.FullName, Path.Combine(logDirectory, fileInfo.Name));
                    }
                }
                catch
                {
                    // There may be other processes accessing the log files.
                }
            });
        }
    }
}
