/*
 * Keeps one container per open workbook in a static concurrent dictionary. Register and Unregister
 * hold a shared lock, so checking for a workbook and then adding or removing it happens as one
 * step. A sheet change, a new sheet or a sheet deletion calls Workbook_Update and then
 * UnregisterWorkbookHandlers, so only the first such event after Initialize is handled. Closing
 * drops the workbook's WorkbookChanged entry, and a window resize recomputes the embedded
 * browser's position and height in SessionController.
 */
namespace BellaTro.Ribbon
{
    using System;
    using System.Collections.Concurrent;
    using System.Drawing;
    using System.Linq;
    using Excel = Microsoft.Office.Interop.Excel;
    using NLog;
    using Shared.Functions;
    using Shared.Helpers;

    internal partial class WorkbookHandlerContainer
    {
        static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        static readonly ConcurrentDictionary<Excel.Workbook, WorkbookHandlerContainer> Containers =
            new ConcurrentDictionary<Excel.Workbook, WorkbookHandlerContainer>();

        static readonly object Locker = new object();

        readonly Excel.Workbook _workbook;

        WorkbookHandlerContainer(Excel.Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// Returns false if the workbook is already registered. Initialize runs inside the lock,
        /// before the container is added.
        /// </summary>
        public static bool Register(Excel.Workbook workbook)
        {
            lock (Locker)
            {
                if (Containers.ContainsKey(workbook))
                {
                    return false;
                }

                var wbc = new WorkbookHandlerContainer(workbook);
                wbc.Initialize();
                return Containers.TryAdd(workbook, wbc);
            }
        }

        /// <summary>
        /// Returns false for a workbook that is not registered; otherwise it removes the container
        /// and detaches its handlers.
        /// </summary>
        public static bool Unregister(Excel.Workbook workbook)
        {
            lock (Locker)
            {
                if (!Containers.ContainsKey(workbook) || !Containers.TryRemove(workbook, out var wbc))
                {
                    return false;
                }

                wbc.UnregisterWorkbookHandlers(workbook);
                return true;
            }
        }

        /// <summary>
        /// Takes no lock and does nothing for a workbook that is not registered.
        /// </summary>
        public static void SetEmbeddedBrowserPosition(Excel.Workbook workbook)
        {
            if (Containers.ContainsKey(workbook))
            {
                Containers[workbook].SetEmbeddedBrowserPosition();
            }
        }

        void SheetChangeEventHandler(object source, Excel.Range r)
        {
            Workbook_Update(_workbook);
            UnregisterWorkbookHandlers(_workbook);
        }

        void NewSheetEventHandler(object sheet)
        {
            Workbook_Update(_workbook);
            UnregisterWorkbookHandlers(_workbook);
        }

        void Worksheet_Delete(object source)
        {
            Workbook_Update(_workbook);
            UnregisterWorkbookHandlers(_workbook);
        }

        /// <summary>
        /// cancel is left unchanged, so the close goes ahead.
        /// </summary>
        void BeforeCloseEventHandler(ref bool cancel)
        {
            SessionController.WorkbookChanged.Remove(_workbook.FullName);
            UnregisterWorkbookHandlers(_workbook);
        }

        void WindowResizeEventHandler(Excel.Window window)
        {
            SetEmbeddedBrowserPosition();
        }

        /// <summary>
        /// Throws ArgumentException when there is no workbook or the workbook has no worksheets. It
        /// measures the first worksheet, not necessarily the active one.
        /// </summary>
        void SetEmbeddedBrowserPosition()
        {
            Assert.IsTrue("There is no active workbook", _workbook != null);

            if (_workbook == null)
            {
                return;
            }

            var worksheet = _workbook.Worksheets.OfType<Excel.Worksheet>().FirstOrDefault();
            Assert.IsTrue("There is no active worksheet", worksheet != null);

            if (worksheet == null)
            {
                return;
            }

            // Disable formula bar and headings before doing calculations
            _workbook.Application.DisplayFormulaBar = false;
            // Window 1 is the window whose headings are hidden here and then shown again.
            var window = _workbook.Application.Windows[1];
            window.DisplayHeadings = false;

            // Cell A1 is measured while the formula bar and headings are hidden, so the point is
            // where the grid begins without them.
            SessionController.ScreenPosition =
                GetScreenPositionFromCell(worksheet.Cells[1, 1] as Excel.Range, AddinModule.CurrentInstance.ExcelApp);
            SessionController.ScreenHeight = (int) (_workbook.Application.ActiveWindow.Height * 1.33);

            // Enable formula bar and headings back again
            window.DisplayHeadings = true;
            // The formula bar and headings are always switched back on, whatever they were before.
            _workbook.Application.DisplayFormulaBar = true;
        }

        /// <summary>
        /// X is the cell's Left converted straight to an integer. Y is the screen pixel for the
        /// cell's Top plus one point; a Top of 0 queries PointsToScreenPixelsY(1). The window's COM
        /// object is released once the values are read.
        /// </summary>
        static Point GetScreenPositionFromCell(Excel.Range cell, Excel._Application excel)
        {
            var window = excel.Windows[1];
            if (window == null)
            {
                throw new Exception("Error retrieving active Excel-window.");
            }

            var pointfromScreen = new Point
            {
                X = Convert.ToInt32(cell.Left),
                Y = window.PointsToScreenPixelsY(Convert.ToInt32(cell.Top) + 1)
            };

            System.Runtime.InteropServices.Marshal.ReleaseComObject(window);

            return pointfromScreen;
        }
    }
}
