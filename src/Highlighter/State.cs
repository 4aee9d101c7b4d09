/*
 * Holds highlighter option flags plus a selection string; every flag starts off except Formulas,
 * which starts on.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace BellaTro.Ribbon.Highlighter
{
  public class State
  {
    public Boolean IsEnabled { get; set; } = false;
    public Boolean Formulas { get; set; } = true;
    public Boolean FunctionType { get; set; } = false;
    public String FunctionTypeSelection { get; set; } = "";
    public Boolean FormulaScope { get; set; } = false;
    public Boolean DataType { get; set; } = false;
    public Boolean ConsistentFormulas { get; set; } = false;

  }
}
