/*
 * Wraps the worksheet protection calls used by the protection pane and manages the conditional
 * format that highlights unlocked cells. Protection state is read from ProtectContents. A password
 * is detected by trying an unprotect and, if that works, restoring the earlier options. Password
 * protection without a given password goes through Excel's built-in Protect Sheet dialog, which
 * needs the target sheet active. The highlighter gathers unlocked cells with a format-based Find,
 * unions them and adds an expression condition, which IsUnlockedCellsHighlighterEnabled later
 * recognises by its formula text.
 */
using System;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Highlighter;

namespace BellaTro.Ribbon.ProtectionManager
{
    internal class ProtectionService
    {
        public bool IsProtected(Worksheet sheet)
        {
            // Only contents protection counts, so a sheet that protects just objects or scenarios
            // reads as unprotected.
            return sheet.ProtectContents;
        }

        public bool IsPasswordProtected(Worksheet sheet)
        {
            if (!IsProtected(sheet))
            {
                return false;
            }
            // Probes for a password by unprotecting with an empty one. If that works, the sheet
            // had no password and is protected again without one, allowing what it allowed, so the
            // call leaves the sheet briefly unprotected.
            var protectAgain = sheet.CaptureProtectionOptions();
            if (Unprotect(sheet, ""))
            {
                protectAgain();

                return false;
            }

            // Unprotect catches every exception, so any failure of the probe, not only a wrong
            // password, is reported here as a password being set.
            return true;
        }

        public void Protect(Worksheet sheet)
        {
            // No arguments are passed, so no password is set.
            sheet.Protect();
        }

        /// <summary>
        /// With no password given, Excel's own Protect Sheet dialog asks the user; a cancelled
        /// dialog protects the sheet again as it was. The dialog acts on the active sheet,
        /// so the target is made visible and activated, and the previous sheet and visibility are
        /// restored afterwards, even when Excel refuses a step. The flag is raised only for the
        /// duration of that switch.
        /// </summary>
        public void PasswordProtect(Worksheet sheet, string password = null)
        {
            var protectAgain = sheet.CaptureProtectionOptions();
            sheet.Unprotect();
            if (password == null)
            {
                AddinModule.CurrentInstance.ProtectionManagerIsTemporarilySwitchingForPasswordProtection = true;
                var currentSheet = AddinModule.CurrentInstance.SessionManager.CurrentWorksheet;
                var visibility = sheet.Visible;
                try
                {
                    sheet.Visible = XlSheetVisibility.xlSheetVisible;
                    sheet.Activate();

                    if (!AddinModule.CurrentInstance.ExcelApp.Dialogs[XlBuiltInDialog.xlDialogProtectDocument].Show())
                    {
                        protectAgain();
                    }
                }
                finally
                {
                    // The previous sheet is reactivated before the target's visibility is set
                    // back, so the target is no longer active when it may be hidden again.
                    currentSheet.Activate();
                    AddinModule.CurrentInstance.ProtectionManagerIsTemporarilySwitchingForPasswordProtection = false;
                    sheet.Visible = visibility;
                }
            }
            else sheet.Protect(Password: password);
        }

        /// <summary>
        /// Returns false instead of throwing when Excel rejects the unprotect, for example on a
        /// wrong password. A null password calls the overload without arguments.
        /// </summary>
        public bool Unprotect(Worksheet sheet, string password = null)
        {
            try
            {
                if (password != null)
                {
                    sheet.Unprotect(password);
                }
                else sheet.Unprotect();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A cell's Locked flag only takes effect while its sheet is protected.
        /// </summary>
        public void Lock(Range range)
        {
            range.Locked = true;
        }

        public void Unlock(Range range)
        {
            range.Locked = false;
        }

        public void EnableUnlockedCellsHighlighter(Worksheet sheet)
        {
            // An empty result still adds the sheet-wide condition, just without the unlocked-cell
            // rule.
            var unlockedCells = GetUnlockedCells(sheet);
            if (unlockedCells.Count < 1)
            {
                ConditionalFormats.Add(
                    sheet,
                    XlColorIndex.xlColorIndexNone,
                    HighlighterConfigData.Conditions["Activate"]);
            }
            else
            {
                // Seeded with the first cell and grown by Union into one multi-area range, so a
                // single condition covers every unlocked cell.
                Range range = unlockedCells[0];
                foreach (var unlockedCell in unlockedCells)
                {
                    range = AddinModule.CurrentInstance.ExcelApp.Union(range, unlockedCell);
                }
                ConditionalFormats.Add(
                    sheet,
                    XlColorIndex.xlColorIndexNone,
                    HighlighterConfigData.Conditions["Activate"]);
                // The new condition is moved to first priority and stops later conditions when it
                // matches, so the unlocked-cell colour wins over the sheet-wide one.
                var condition = (FormatCondition)range.FormatConditions.Add(
                    XlFormatConditionType.xlExpression,
                    Type.Missing,
                    HighlighterConfigData.Conditions["ProtectionManager UnlockedCells"],
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                condition.Interior.Color = HighlighterConfigData.Colors["ProtectionManager UnlockedCells"];
                condition.StopIfTrue = true;
                condition.SetFirstPriority();
            }
        }

        public void DisableUnlockedCellsHighlighter(Worksheet sheet)
        {
            ConditionalFormats.DeleteAll(sheet);
        }

        public bool IsUnlockedCellsHighlighterEnabled(Worksheet sheet)
        {
            // The highlighter is recognised by its formula text, searched across the conditions of
            // the whole sheet. Colour scales, data bars and icon sets are no FormatCondition.
            var formatConditions = sheet.Cells.FormatConditions;
            foreach (object formatCondition in formatConditions)
            {
                // This is an exact string match, so a condition whose formula text differs in any
                // character is not recognised.
                if ((formatCondition as FormatCondition)?.Formula1 == HighlighterConfigData.Conditions["ProtectionManager UnlockedCells"])
                {
                    return true;
                }
            }
            return false;
        }

        private System.Collections.Generic.IList<Range> GetUnlockedCells(Worksheet sheet)
        {
            // A format-based Find reads the application-wide FindFormat, so the Locked criterion
            // is set here, and the previous setting is restored in finally even when the search
            // throws.
            var oldSetting = AddinModule.CurrentInstance.ExcelApp.FindFormat.Locked;
            try
            {
                AddinModule.CurrentInstance.ExcelApp.FindFormat.Locked = false;
                var result = new System.Collections.Generic.List<Range>();
                // Cells outside the range this returns are not searched.
                var usedRange = sheet.UsedRangeFromA1();
                Range first = null;
                var foundUnlockedCell =
                    usedRange.Find(
                        "",
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        XlSearchDirection.xlNext,
                        Type.Missing,
                        Type.Missing,
                        true);
                // No unlocked cell was found in the range, so an empty list is returned.
                if (foundUnlockedCell == null)
                {
                    return result;
                }
                first = foundUnlockedCell;
                do
                {
                    result.Add(foundUnlockedCell);
                    // Find wraps around to the start, so the loop stops when it comes back to the
                    // first cell's address. Example: with unlocked cells B2 and D5, it yields B2,
                    // then D5, then B2 again, which ends the loop.
                    foundUnlockedCell = usedRange.Find("", foundUnlockedCell, Type.Missing, Type.Missing, Type.Missing,
                        XlSearchDirection.xlNext, Type.Missing, Type.Missing, true);
                } while (foundUnlockedCell != null && foundUnlockedCell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] != first.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]);

                return result;
            }
            finally
            {
                AddinModule.CurrentInstance.ExcelApp.FindFormat.Locked = oldSetting;
            }
        }
    }
}
