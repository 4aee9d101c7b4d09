/*
 * Opens a file or program through the operating system shell, behind an interface that can be
 * swapped.
 */
using System.Diagnostics;

namespace BellaTro.Ribbon.Shared.Helpers
{
    public class StartService : IStartService
    {
        public void StartProcess(string process)
        {
            Process.Start(process);
        }
    }

    public interface IStartService
    {
        void StartProcess(string process);
    }
}
