/*
 * Keeps one controller per highlighter task pane in a static thread-safe dictionary shared by all
 * callers; the constructor is private, so GetInstance is the only way to obtain one.
 */
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Shared.Functions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BellaTro.Ribbon.Highlighter
{
  /// <summary>
  /// The class for communicating between the Highlighter interface and the Highlighter functionality.
  /// </summary>
  [Obsolete]
  public class HighlighterController : SessionController
  {
    private readonly HighlighterTaskPane _highlighterTaskPane;
    private static readonly ConcurrentDictionary<HighlighterTaskPane, HighlighterController> Instances = new ConcurrentDictionary<HighlighterTaskPane, HighlighterController>();

    public Dictionary<string, HighlighterCalculator> Highlighters { get; set; } = new Dictionary<string, HighlighterCalculator>();

    private HighlighterController(HighlighterTaskPane highlighterTaskPane)
    {
      _highlighterTaskPane = highlighterTaskPane;
    }

    public static HighlighterController GetInstance(HighlighterTaskPane taskPane)
    {
      // Under contention the factory may run more than once, but only one controller is stored and
      // every caller receives that one.
      return Instances.GetOrAdd(taskPane, x => new HighlighterController(x));
    }

    public void Hide(Workbook workbook)
    {

    }
  }
}
