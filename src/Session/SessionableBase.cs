namespace BellaTro.Ribbon.Session
{
    /// <summary>
    /// Base of the per-workbook and per-worksheet managers: gives them the session they belong to.
    /// </summary>
    internal abstract class SessionableBase
    {
        protected SessionableBase(SessionManager sessionManager)
        {
            SessionManager = sessionManager;
        }

        protected SessionManager SessionManager { get; }
    }
}
