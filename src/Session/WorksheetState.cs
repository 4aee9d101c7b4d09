using System;
using BellaTro.Ribbon.Highlighter;
using BellaTro.Ribbon.ProtectionManager;

namespace BellaTro.Ribbon.Session
{
    /// <summary>
    /// What the add-in keeps per worksheet: its highlighter and its protection manager.
    /// </summary>
    internal class WorksheetState : IDisposable
    {
        private readonly SessionManager _sessionManager;
        private HighlighterManager _highlighter;
        private ProtectionManagerManager _protectionManager;

        public WorksheetState(SessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        /// <summary>Created on first use, while this worksheet is the current one.</summary>
        public HighlighterManager Highlighter =>
            _highlighter ?? (_highlighter = new HighlighterManager(_sessionManager));

        /// <summary>Created on first use, while this worksheet is the current one.</summary>
        public ProtectionManagerManager ProtectionManager =>
            _protectionManager ?? (_protectionManager = new ProtectionManagerManager(_sessionManager));

        internal object[] Managers => new object[] { _highlighter, _protectionManager };

        public void Dispose()
        {
            _highlighter?.Dispose();
            _highlighter = null;
            _protectionManager?.Dispose();
            _protectionManager = null;
        }
    }
}
