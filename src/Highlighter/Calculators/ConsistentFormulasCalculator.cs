/*
 * Marks formula cells whose R1C1 formula differs from a neighbour's by drawing conditional-format
 * borders on the differing sides. Calculate reads the sheet's formula cells into a row-then-column
 * model, then compares each cell with its four neighbours and groups the cells by the resulting
 * 4-bit side mask. AddConditionalFormats must run after Calculate: it unions each group's cells
 * into one range and adds one border format per mask. Cancellation is checked while building the
 * model and while adding formats, and formats added before a cancellation are deleted again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.ExtensionMethods;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    internal class ConsistentFormulasCalculator : CalculatorBase, ICalculator
    {
        /// <summary>
        /// Keyed by side mask (0 to 15); each list holds the cells whose differing sides give
        /// exactly that mask. A list is created and given its first cell in the same step, so none
        /// is empty.
        /// </summary>
        private Dictionary<int, List<Range>> _borderCells = new Dictionary<int, List<Range>>();
        /// <summary>
        /// Formula cells indexed by row, then column, so a neighbour lookup is two dictionary
        /// probes instead of a call into Excel.
        /// </summary>
        private Dictionary<int, Dictionary<int, FormulaCell>> _formulaCells = new Dictionary<int, Dictionary<int, FormulaCell>>();

        /// <summary>
        /// Each side is its own power of two, so OR-ing any set of sides gives a distinct mask from
        /// 0 to 15.
        /// </summary>
        private enum BorderSide
        {
            None = 0,
            Top = 1,
            Right = 2,
            Bottom = 4,
            Left = 8
        }
        
        public ConsistentFormulasCalculator(HighlighterManager highlighter) : base(highlighter)
        {
        }

        public void AddConditionalFormats()
        {
            // There is nothing to format when Calculate found no formula cells or was cancelled
            // before any cell was grouped.
            if (AddinModule.CurrentInstance.HighlighterShouldCancel || _borderCells.Count == 0)
            {
                return;
            }

            var lineColor = HighlighterConfigData.Colors["ConsistentFormulas"];
            var condition = HighlighterConfigData.Conditions["ConsistentFormulas"];
            foreach (var linePermutation in _borderCells.Keys)
            {
                if (AddinModule.CurrentInstance.HighlighterShouldCancel)
                {
                    // Removes the border formats already added for earlier masks, so a cancelled
                    // run leaves none of them behind.
                    ConditionalFormats.DeleteByCondition("ConsistentFormulas");
                    return;
                }

                // The mask-0 group, whose cells match on all sides, is also formatted here, with
                // all four sides false.
                var top = IsBorderSideSet(BorderSide.Top, linePermutation);
                var right = IsBorderSideSet(BorderSide.Right, linePermutation);
                var bottom = IsBorderSideSet(BorderSide.Bottom, linePermutation);
                var left = IsBorderSideSet(BorderSide.Left, linePermutation);

                // Union joins the group's cells into one multi-area range, so each mask needs one
                // format rather than one per cell. For example, mask 6 (Right 2 + Bottom 4) gives
                // right and bottom true, top and left false.
                var range = _borderCells[linePermutation][0];
                for (var i = 1; i < _borderCells[linePermutation].Count; i++)
                {
                    range = Workbook.Application.Union(range, _borderCells[linePermutation][i]);
                }

                ConditionalFormats.AddBorderFormat(range, lineColor, condition, left, right, top, bottom);
            }
        }

        public void Calculate()
        {
            var formulaCells = Sheet.GetFormulaCells();
            if (formulaCells == null)
            {
                return;
            }

            // Grouping waits for the whole model because a cell's right and bottom neighbours are
            // only known once later cells have been read.
            BuildFormulaModel(formulaCells);
            GroupIntoBorderPermutation();
        }

        public override void Dispose(bool dispose)
        {
            // Keys and values are copied with ToArray before the loops; each FormulaCell drops its
            // Range. The fields are then null, so the calculator cannot be used again.
            foreach (var row in _formulaCells.Keys.ToArray())
            {
                foreach (var formulaCell in _formulaCells[row].Values.ToArray())
                {
                    formulaCell.Dispose();
                }
            }

            _formulaCells = null;
            _borderCells = null;
        }

        private void BuildFormulaModel(Range formulaCells)
        {
            foreach (Range cell in formulaCells)
            {
                if (AddinModule.CurrentInstance.HighlighterShouldCancel)
                {
                    return;
                }

                var row = cell.Row;
                var column = cell.Column;
                // In R1C1 notation a copied formula reads the same in every cell: =A1+1 in B1 and
                // =A2+1 in B2 are both =RC[-1]+1, so equal strings mean a consistent formula.
                var formula = (string) cell.FormulaR1C1;

                if (!_formulaCells.ContainsKey(row))
                {
                    _formulaCells[row] = new Dictionary<int, FormulaCell>();
                }

                // A cell address that comes up twice overwrites the earlier entry.
                _formulaCells[row][column] = new FormulaCell(cell, formula);
            }
        }

        /// <summary>
        /// Zip each cell's 4 neighbors (top, right down, left) in a 4 bit bitmask
        /// Values for each bit are Top = 1, Right = 2, Bottom = 4, Left = 8, 
        /// so a bitmask with only the right bit set has the value 2,
        /// and an bitmask where all sides are consistent has the value 0
        /// </summary>
        private void EvaluateNeighbors(int row, int column, FormulaCell formulaCell)
        {
            // A side's bit is set when that neighbour is off the sheet, is not a formula cell, or
            // has a different formula. A cell that matches only its top neighbour gets 2 + 4 + 8 =
            // 14.
            var top = IsNeighborSame(row, column, formulaCell, BorderSide.Top) ? BorderSide.None : BorderSide.Top;
            var right = IsNeighborSame(row, column, formulaCell, BorderSide.Right) ? BorderSide.None : BorderSide.Right;
            var bottom = IsNeighborSame(row, column, formulaCell, BorderSide.Bottom) ? BorderSide.None : BorderSide.Bottom;
            var left = IsNeighborSame(row, column, formulaCell, BorderSide.Left) ? BorderSide.None : BorderSide.Left;
            var key = (int) (left | right | top | bottom);

            if (!_borderCells.ContainsKey(key))
            {
                _borderCells.Add(key, new List<Range>());
            }
            _borderCells[key].Add(formulaCell.Cell);
        }

        private void GroupIntoBorderPermutation()
        {
            foreach (var row in _formulaCells.Keys)
            {
                foreach (var column in _formulaCells[row].Keys)
                {
                    EvaluateNeighbors(row, column, _formulaCells[row][column]);
                }
            }
        }

        private static bool IsBorderSideSet(BorderSide borderSide, int borderSideSet)
        {
            // With mask 14, Top gives 14 & 1 = 0 (false) and Right gives 14 & 2 = 2 (true).
            return ((int) borderSide & borderSideSet) != 0;
        }

        private bool IsNeighborSame(int row, int column, FormulaCell formulaCell, BorderSide side)
        {
            // Top moves one row up and Bottom one row down; Right and Left shift the column
            // instead.
            var rowDelta = side == BorderSide.Top ? -1 : side == BorderSide.Bottom ? 1 : 0;
            var columnDelta = side == BorderSide.Right ? 1 : side == BorderSide.Left ? -1 : 0;
            var neighborRow = row + rowDelta;
            var neighborColumn = column + columnDelta;
            // Excel rows and columns start at 1, so 0 means the cell sits on the sheet's top or
            // left edge. No upper bound is checked because a missing neighbour simply fails the
            // lookup below.
            if (neighborRow < 1 || neighborColumn < 1)
            {
                return false;
            }

            var hasFormulaCell = _formulaCells.ContainsKey(neighborRow) &&
                                  _formulaCells[neighborRow].ContainsKey(neighborColumn);
            if (!hasFormulaCell)
            {
                return false;
            }

            // Consistency is plain string equality of the two R1C1 formula texts.
            return formulaCell.Formula == _formulaCells[neighborRow][neighborColumn].Formula;
        }

        /// <summary>
        /// Pairs a cell's Range with its R1C1 formula text; Dispose only drops the Range reference.
        /// </summary>
        private class FormulaCell : IDisposable
        {
            public readonly string Formula;
            public Range Cell;

            public FormulaCell(Range cell, string formula)
            {
                Cell = cell;
                Formula = formula;
            }

            public void Dispose()
            {
                Cell = null;
            }
        }
    }
}
