/*
 * Finds the worksheet cells and ranges that a formula feeds into chosen functions or binary
 * operators. Setting Formula parses it into a Traverser, which Find uses, so Formula must be set
 * before Find. Find walks the tree once per Operation and stores the current one in
 * _currentOperation, which the match and collect callbacks read. Each reference found under a
 * matched call or operator is resolved on _sheet and added to Result under the operation's Name.
 * Neither Find nor a new Formula clears Result, so entries accumulate across calls.
 */
namespace BellaTro.Ribbon.Highlighter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Irony.Parsing;
    using Microsoft.Office.Interop.Excel;
    using XLParser;

    internal class ReferenceFinder
    {
        private readonly Worksheet _sheet;
        private Operation _currentOperation;
        private string _formula;
        private Traverser _traverser;
        public enum OperationType
        {
            Function,
            FunctionGroup,
            Operator
        }
        /// <summary>
        /// A key may hold duplicates. For example, a formula with two separate SUM calls on the
        /// same cell yields that cell twice under the SUM operation.
        /// </summary>
        public Dictionary<string, List<Range>> Result =
            new Dictionary<string, List<Range>>();

        public ReferenceFinder(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public string Formula
        {
            get => _formula;
            set
            {
                _formula = value;
                _traverser = new Traverser(_formula);
            }
        }
        
        /// <summary>
        /// Function and FunctionGroup are handled alike. If a formula failed to parse, the
        /// traverser only logs a warning and nothing is added. An unknown type throws after earlier
        /// operations have already filled Result.
        /// </summary>
        public void Find(List<Operation> searchOperations)
        {
            foreach (var operation in searchOperations)
            {
                _currentOperation = operation;
                switch (_currentOperation.Type)
                {
                    case OperationType.Function:
                    case OperationType.FunctionGroup:
                        _traverser.BreadthFirst(IsAnyTargetFunction, AddCellsFoundInArguments);
                        break;
                    case OperationType.Operator:
                        _traverser.BreadthFirst(IsTargetOperator, AddCellsAffectedByOperator);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The node's text is cut from _formula by its span. For example, EndPosition 8 and Length
        /// 5 give Substring(3, 5). If the text cannot be resolved on _sheet, the exception is
        /// swallowed, but the list for the name already exists, so a key can hold an empty list.
        /// </summary>
        private void AddCells(ParseTreeNode node)
        {
            try
            {
                SourceSpan span = node.Span;
                int start = span.EndPosition - span.Length;
                int end = span.EndPosition;

                string address = _formula.Substring(start, end-start);

                if (!Result.ContainsKey(_currentOperation.Name))
                {
                    Result[_currentOperation.Name] = new List<Range>();
                }

                Result[_currentOperation.Name].Add(_sheet.Range[address]);
            }
            catch
            {
            }
        }
        
        private void AddCellsAffectedByOperator(ParseTreeNode node)
        {
            // Three children are left operand, operator and right operand. Two children are
            // operator and operand. Any other count adds nothing.
            bool isInfix = node.ChildNodes.Count == 3;
            bool isPrefix = node.ChildNodes.Count == 2;

            if (isInfix)
            {
                ParseTreeNode left = node.ChildNodes[0];
                ParseTreeNode right = node.ChildNodes[2];
                
                // Operation applies to left side, add cells
                Traverser.DepthFirst(IsReference, AddCells, left);
                // Operation applies to right side, add cells
                Traverser.DepthFirst(IsReference, AddCells, right);
            }
            else if (isPrefix)
            {
                var operand = node.ChildNodes[1];
                
                Traverser.DepthFirst(IsReference, AddCells, operand);
            }
        }
        
        private void AddCellsFoundInArguments(ParseTreeNode node)
        {
            // While viewing full argument list, find any references, add them.
            Traverser.DepthFirst(IsReference, AddCells, node);
        }

        /// <summary>
        /// The function token's ValueString is tested against each symbol regex. For example, an
        /// Operation named "sum" builds a pattern that matches both the token SUM( and sum.
        /// </summary>
        private bool IsAnyTargetFunction(ParseTreeNode node)
        {
            // Built-in, user-defined and reference-returning calls (IF, INDEX, CHOOSE, OFFSET,
            // INDIRECT) all have the shape call, then name, then token; any other shape is not a target.
            if (ExcelFormulaParser.Type(node) != "FunctionCall" && ExcelFormulaParser.Type(node) != "UDFunctionCall" && ExcelFormulaParser.Type(node) != "ReferenceFunctionCall") return false;
            if (node.ChildNodes.Count == 0) return false;

            var nameNode = node.ChildNodes[0];
            if (ExcelFormulaParser.Type(nameNode) != "FunctionName" && ExcelFormulaParser.Type(nameNode) != "UDFName" && ExcelFormulaParser.Type(nameNode) != "RefFunctionName") return false;
            if (nameNode.ChildNodes.Count == 0) return false;

            var tokenNode = nameNode.ChildNodes[0];
            if (ExcelFormulaParser.Type(tokenNode) != "ExcelFunction" && ExcelFormulaParser.Type(tokenNode) != "UDFToken" &&
                ExcelFormulaParser.Type(tokenNode) != "ExcelRefFunctionToken" && ExcelFormulaParser.Type(tokenNode) != "ExcelConditionalRefFunctionToken") return false;

            var name = tokenNode.Token?.ValueString;
            if (name == null) return false;

            foreach (var symbol in _currentOperation.Symbols)
            {
                if (symbol.IsMatch(name))
                    return true;
            }

            return false;
        }

        private static bool IsCellReference(ParseTreeNode node)
        {
            if (node.ChildNodes.Count == 0) return false;
            return ExcelFormulaParser.Type(node.ChildNodes[0]) == "Cell";
        }

        /// <summary>
        /// Matches a reference whose first child is a reference call whose first operand is a plain
        /// cell. Only that left endpoint is checked.
        /// </summary>
        private static bool IsRangeReference(ParseTreeNode node)
        {
            if (node.ChildNodes.Count == 0) return false;

            ParseTreeNode refToken = node.ChildNodes[0];
            if (ExcelFormulaParser.Type(refToken) != "ReferenceFunctionCall" || refToken.ChildNodes.Count == 0) return false;

            ParseTreeNode referenceNode = refToken.ChildNodes[0];
            if (ExcelFormulaParser.Type(referenceNode) != "Reference" || referenceNode.ChildNodes.Count == 0) return false;

            ParseTreeNode cellNode = referenceNode.ChildNodes[0];
            return ExcelFormulaParser.Type(cellNode) == "Cell";
        }

        private static bool IsReference(ParseTreeNode node)
        {
            // DepthFirst stops at a matching node, so an outer range reference is taken whole and
            // the cells inside it are not added again.
            return ExcelFormulaParser.Type(node) == "Reference" && (
                IsCellReference(node) ||
                IsRangeReference(node));
        }

        private bool IsTargetOperator(ParseTreeNode node)
        {
            // Ignore prefix operations (2 children)
            bool isInfixOperator = ExcelFormulaParser.Type(node) == "FunctionCall" && node.ChildNodes.Count == 3;
            if (!isInfixOperator)
                return false;

            var operatorToken = node.ChildNodes[1];
            
            // Currently all operators are one character and the ValueString is this character
            return _currentOperation.Symbols[0].IsMatch(operatorToken.Token.ValueString);
        }
        
        /// <summary>
        /// Name keys Result, Type selects how Find matches, and Symbols hold the compiled patterns.
        /// </summary>
        internal class Operation
        {
            public string Name;
            public List<Regex> Symbols;
            public OperationType Type;

            public Operation(string name, OperationType type, List<string> symbolStrings = null)
            {
                Name = name;
                // Type must be assigned before Symbols are built, because CreateRegexFromSymbol
                // reads it. Without symbolStrings, the upper-cased name is the only symbol.
                Type = type;
                List<string> symbols = symbolStrings ?? new List<string> { name.ToUpper() };
                Symbols = symbols.Select(CreateRegexFromSymbol).ToList();
            }

            private Regex CreateRegexFromSymbol(string symbol)
            {
                string escapedSymbol = Regex.Escape(symbol);
                var searchString = Type == OperationType.Operator
                    ? $@"^\s*[{escapedSymbol}]\s*$"
                    : $@"^\s*{escapedSymbol}\s*\(?\s*$";
                return new Regex(searchString, RegexOptions.IgnoreCase);
            }
        }
    }
}
