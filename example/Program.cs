// The stand-in host: does Excel's part and no more. It starts Excel (the stand-in), loads the
// BellaTro add-in through Add-in Express (the stand-in) as Excel does at its start, opens the
// workbooks named on the command line and runs Excel's window until it is closed.
using System;
using System.Windows.Forms;
using AddinExpress.MSO;
using BellaTro.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Host
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            var excel = Start(args);
            Application.Run(excel.MainWindow);
        }

        /// <summary>Excel with the add-in loaded and the workbooks open; the caller runs the window.</summary>
        public static Excel.Application Start(params string[] workbooks)
        {
            ShellExecute.Install();
            var excel = new Excel.Application();
            ADXAddinModule.Connect(typeof(AddinModule), excel);
            foreach (var path in workbooks)
            {
                excel.Workbooks.Open(path);
            }
            excel.MainWindow.Show();
            return excel;
        }
    }
}
