using System;
using BellaTro.Ribbon.SheetManager;

namespace BellaTro.Ribbon.Session
{
    /// <summary>
    /// What the add-in keeps per workbook: the server's id for it, when it was last analyzed and its
    /// sheet manager.
    /// </summary>
    internal class WorkbookState : IDisposable
    {
        private readonly SessionManager _sessionManager;
        private SheetManagerManager _sheetManagerManager;

        public WorkbookState(SessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        /// <summary>The server's id of the uploaded workbook; null until an upload succeeds.</summary>
        public string Id { get; set; }

        /// <summary>DateTime.MinValue means the workbook has not been analyzed.</summary>
        public DateTime LastAnalysis { get; set; } = DateTime.MinValue;

        /// <summary>Created on first use, while this workbook is the current one.</summary>
        public SheetManagerManager SheetManagerManager =>
            _sheetManagerManager ?? (_sheetManagerManager = new SheetManagerManager(_sessionManager));

        internal object[] Managers => new object[] { _sheetManagerManager };

        public void Dispose()
        {
            _sheetManagerManager?.Dispose();
            _sheetManagerManager = null;
        }
    }
}
