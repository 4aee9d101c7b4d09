/*
 * Creates and removes Excel expression-type conditional formatting rules on the highlighter's
 * worksheet, and checks whether that sheet may be changed. The instance Add overloads and AddFor
 * build a formatting callback and pass it to the private Add. That method adds the rule to a
 * range, or to the whole sheet when none is given, then applies the callback, moves the rule to
 * first priority and sets StopIfTrue. A rule is found for deletion only when its Formula1 exactly
 * equals a value in HighlighterConfigData.Conditions. The static members take the worksheet
 * directly instead of reading it from the HighlighterManager.
 */
namespace BellaTro.Ribbon.Highlighter
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Excel;
    using BellaTro.Ribbon.Core.Extensions;
    using NLog;

    /// <summary>
    ///     Functions for working with Microsoft EXCEL <see cref="FormatConditions" />
    /// </summary>
    internal class ConditionalFormats
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sheet is read from this manager on every call, so rules go to whatever sheet it holds at
        /// that moment. The checking and deleting members return early when Sheet is null.
        /// </summary>
        private readonly HighlighterManager _highlighter;
        private readonly ProtectionManager.ProtectionService _protectionService = new ProtectionManager.ProtectionService();

        public ConditionalFormats(HighlighterManager highlighter)
        {
            _highlighter = highlighter;
        }

        /// <summary>
        /// Fills matching cells with an RGB color. With stopIfTrue left at true, once this rule
        /// holds for a cell, rules of lower priority are not applied to it.
        /// </summary>
        public void Add(Color color, string formula, Range range = null, bool stopIfTrue = true)
        {
            Add(condition => condition.Interior.Color = color, formula, range, stopIfTrue);
        }

        public void Add(
            XlColorIndex interiorColorIndex,
            XlLineStyle borderLineStyle,
            string formula,
            Range range = null,
            bool stopIfTrue = true)
        {
            Action<FormatCondition> applyFormatting = condition =>
            {
                condition.Borders.LineStyle = borderLineStyle;
                condition.Interior.ColorIndex = interiorColorIndex;
            };

            Add(applyFormatting, formula, range, stopIfTrue);
        }

        /// <summary>
        /// Adds a rule that only recolors the chosen edges. Edges left false keep their own
        /// formatting, and with all four false the rule changes no border.
        /// </summary>
        public void AddBorderFormat(Range range, Color color, string formula, bool leftBorder = false, bool rightBorder = false, bool topBorder = false, bool bottomBorder = false)
        {
            // A null or empty range is skipped before any COM call.
            if (IsEmpty(range))
                return;

            try
            {
                FormatCondition condition = (FormatCondition)range.FormatConditions.Add(
                    XlFormatConditionType.xlExpression,
                    Type.Missing,
                    formula,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);

                // All chosen edges share this one color, made by passing the input color through
                // Lerp toward black with factor 0.20.
                Color darkerColor = color.Lerp(Color.Black, 0.20f);

                if (leftBorder)
                {
                    condition.Borders[XlBordersIndex.xlEdgeLeft].Color = darkerColor;
                }
                if (rightBorder)
                {
                    condition.Borders[XlBordersIndex.xlEdgeRight].Color = darkerColor;
                }
                if (topBorder)
                {
                    condition.Borders[XlBordersIndex.xlEdgeTop].Color = darkerColor;
                }
                if (bottomBorder)
                {
                    condition.Borders[XlBordersIndex.xlEdgeBottom].Color = darkerColor;
                }
                
                condition.SetFirstPriority();
                // False here, unlike Add's default, so lower-priority rules on the same cells
                // still apply alongside the border.
                condition.StopIfTrue = false;
            }
            catch (COMException e)
            {
                // The exception is only logged, so a failure looks like success to the caller. If
                // it comes after FormatConditions.Add, a partly styled rule stays on the range.
                MyLogger.Debug(e.Message);
            }
        }

        /// <summary>
        /// The same config key must be present in both HighlighterConfigData.Colors and Conditions.
        /// The rule uses Add's default of stopIfTrue true.
        /// </summary>
        public void AddFor(Range cells, string config)
        {
            if (cells == null)
                return;

            Color color = HighlighterConfigData.Colors[config];
            string conditions = HighlighterConfigData.Conditions[config];

            Add(color, conditions, cells);
        }

        private bool AnyBellaTroFormatsPresent()
        {
            if (_highlighter.Sheet == null) return false;

            Range wholeSheet = _highlighter.Sheet.Cells;
            FormatConditions formatConditions = wholeSheet.FormatConditions;

            var conditions = HighlighterConfigData.Conditions.Values.ToList();

            if (formatConditions == null)
            {
                return false;
            }

            // FormatConditions is 1-based, so the walk runs from Count down to 1. It stops at the
            // first rule whose Formula1 equals any configured condition.
            for (int i = formatConditions.Count; i >= 1; i--)
            {
                if (formatConditions[i] is FormatCondition fc && conditions.Contains(fc.Formula1))
                    return true; // bellatro designed alert
            }

            return false;
        }

        /// <summary>
        /// On a protected sheet this asks the user, tries to unprotect with a null password, then
        /// checks again. False therefore means no sheet, a No answer, or protection that stayed on.
        /// </summary>
        public bool CanBeChanged()
        {
            if (_highlighter.Sheet == null)
                return false;

            if (_protectionService.IsProtected(_highlighter.Sheet))
            {
                var result = MessageBox.Show("To enabled or disable the highlighter, please unprotect the sheet. Unprotect the sheet now?", "Sheet is protected", MessageBoxButtons.YesNo);
                if (result == DialogResult.No)
                    return false;

                _protectionService.Unprotect(_highlighter.Sheet, null);

                // Unprotect may leave the sheet protected, so the state is read again instead of
                // assuming success.
                if (_protectionService.IsProtected(_highlighter.Sheet))
                    return false;
            }

            return true;
        }

        public void DeleteAll()
        {
            var conditions = HighlighterConfigData.Conditions.Values.ToList();
            DeleteByConditions(conditions);
        }

        /// <summary>
        /// Adds a whole-sheet fill rule at first priority with StopIfTrue false. It has no empty
        /// check and no catch, so a COMException reaches the caller.
        /// </summary>
        public static void Add(
            Worksheet sheet,
            XlColorIndex interiorColorIndex,
            string formula)
        {
            FormatCondition condition = (FormatCondition)sheet.Cells.FormatConditions.Add(
                XlFormatConditionType.xlExpression,
                XlFormatConditionOperator.xlEqual,
                formula,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing);
            condition.Interior.ColorIndex = interiorColorIndex;
            condition.SetFirstPriority();
            condition.StopIfTrue = false;
        }

        public static void DeleteAll(Worksheet sheet)
        {
            var conditions = HighlighterConfigData.Conditions.Values.ToList();

            // Counting down keeps indexes valid, because deleting rule i only renumbers rules
            // above it, which were already checked. For example, with three rules where 3 and 1
            // match, 3 is deleted, 2 is kept, then 1 is deleted.
            for (int i = sheet.Cells.FormatConditions.Count; i >= 1; i--)
            {
                if (sheet.Cells.FormatConditions[i] is FormatCondition fc && conditions.Contains(fc.Formula1))
                {
                    fc.Delete();
                }
            }
        }

        public void DeleteByCondition(string condition)
        {
            List<string> conditions = new List<string> { HighlighterConfigData.Conditions[condition] };
            DeleteByConditions(conditions);
        }

        /// <summary>
        /// A list entry that matches no rule has no effect. Duplicate entries change nothing.
        /// </summary>
        public void DeleteByConditions(List<string> conditions)
        {
            if (_highlighter.Sheet == null) return;

            Range wholeSheet = _highlighter.Sheet.Cells;
            FormatConditions fcs = wholeSheet.FormatConditions;

            if (fcs == null)
            {
                return;
            }

            for (int i = fcs.Count; i >= 1; i--)
            {
                if (fcs[i] is FormatCondition fc && conditions.Contains(fc.Formula1))
                {
                    fc.Delete();
                }
            }
        }

        private void Add(
            Action<FormatCondition> applyFormatting,
            string formula,
            Range range,
            bool stopIfTrue)
        {
            // When range is null, _highlighter.Sheet must be set. A null Sheet raises an exception
            // here that is not a COMException, so the catch below does not take it.
            if (range == null)
                range = _highlighter.Sheet.Cells;
            if (IsEmpty(range))
            {
                return;
            }

            try
            {
                FormatCondition condition = (FormatCondition)range.FormatConditions.Add(
                    XlFormatConditionType.xlExpression,
                    XlFormatConditionOperator.xlEqual,
                    formula,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);

                // Formatting is set on the returned FormatCondition, so it can only be applied
                // after the rule exists.
                applyFormatting(condition);

                // The newest rule goes ahead of earlier ones. Of two overlapping Add calls with
                // StopIfTrue true, the later one decides the cell's format.
                condition.SetFirstPriority();
                condition.StopIfTrue = stopIfTrue;
            }
            catch (COMException e)
            {
                MyLogger.Debug(e.Message);
            }
        }

        private static bool IsEmpty(Range range)
        {
            // CountLarge comes back untyped. Only a boxed long equal to 0 counts as empty, because
            // any other boxed type becomes null under "as long?" and compares unequal to 0.
            return range == null || (range.CountLarge as long?) == 0;
        }
    }
}
