/*
 * Parses an Excel formula with XLParser's FormulaAnalyzer and walks the resulting tree, calling an
 * action on each node that meets a condition. The constructor keeps the root's children and writes
 * the node types to debug output. If parsing throws, the error is logged and _nodes stays null,
 * which makes BreadthFirst warn and return. BreadthFirst starts from the top-level nodes, while
 * the static DepthFirst starts from any node it is given.
 */
namespace BellaTro.Ribbon.Highlighter
{
    using System;
    using System.Diagnostics;
    using Irony.Parsing;
    using NLog;
    using XLParser;

    internal class Traverser
    {
        public delegate void TraversalAction(ParseTreeNode node);

        public delegate bool TraversalCondition(ParseTreeNode node);

        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        private readonly ParseTreeNodeList _nodes;

        public Traverser(string formula)
        {
            try
            {
                FormulaAnalyzer analyzer = new FormulaAnalyzer(formula);
                _nodes = analyzer.Root.ChildNodes;
                Log(analyzer.Root);
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "FormulaAnalyzer couldn't analyze "+formula+". "+e.Message);
            }
        }
        
        /// <summary>
        /// All siblings at one level are tested before any of their children. The subtrees are then
        /// entered from the last sibling back to the first, because each sibling's recursive call
        /// finishes before the current node descends. Children of a matching node are never
        /// visited.
        /// </summary>
        public void BreadthFirst(
            TraversalCondition condition,
            TraversalAction action,
            ParseTreeNode node = null,
            ParseTreeNodeList siblings = null)
        {
            // Siblings to the right are visited by recursion. The loop then goes down only through
            // the first child, with the node's children as the sibling list for the next pass.
            while (true)
            {
                if (node == null)
                {
                    if (_nodes == null)
                    {
                        MyLogger.Warn("Cannot execute, _nodes is null");
                        return;
                    }
                    // The default start reads index 0, so it expects at least one top-level node.
                    node = _nodes[0];
                }

                if (siblings == null)
                {
                    if (_nodes == null)
                    {
                        MyLogger.Warn("Cannot execute, _nodes is null");
                        return;
                    }
                    siblings = _nodes;
                }

                bool conditionMet = condition(node);
                if (conditionMet)
                    action(node);

                // siblings must contain node; the defaults and the descent step keep this true.
                ParseTreeNode nextSibling = NextSiblingOf(node, siblings);
                if (nextSibling != null)
                    BreadthFirst(condition, action, nextSibling, siblings);

                if (conditionMet || node.ChildNodes.Count == 0)
                    return;

                siblings = node.ChildNodes;
                node = node.ChildNodes[0];
            }

        }

        /// <summary>
        /// A pre-order walk that skips the children of a matching node, so matches nested under it
        /// are not reported separately.
        /// </summary>
        public static void DepthFirst(
            TraversalCondition condition,
            TraversalAction action,
            ParseTreeNode node)
        {
            if (condition(node))
                action(node);
            else
            {
                foreach (ParseTreeNode childNode in node.ChildNodes)
                {
                    DepthFirst(condition, action, childNode);
                }
            }
        }
        
        /// <summary>
        /// Prints one node type per line, indented by depth. The Debug output appears only in
        /// builds with DEBUG defined.
        /// </summary>
        private static void Log(ParseTreeNode node, int level = 0)
        {
            Debug.IndentLevel = level;
            Debug.WriteLine(ExcelFormulaParser.Type(node));

            foreach (ParseTreeNode child in node.ChildNodes)
            {
                Log(child, level+1);
            }
        }

        private static ParseTreeNode NextSiblingOf(ParseTreeNode node, ParseTreeNodeList siblings)
        {
            // Returns null after the last sibling. A node not found in the list gives index -1, so
            // the first sibling is returned.
            int index = siblings.IndexOf(node);
            return index == siblings.Count - 1
                ? null
                : siblings[index + 1];
        }
    }
}
