/*
 * Helpers shared by the test classes. They build rule tables with compilable types, evaluate
 * formulas in throwaway grids, and run edit actions through the same menu items an editor shows.
 * RuleClipboard and Constants are minimal implementations of the library interfaces that the tests
 * pass in.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BNFUP.Interfaces;
using BNFUP.Rules;
using GridFormulas;
using GridFormulas.Interfaces;
using Xunit;
using Grid = FormulaDataGridView.FormulaDataGridView;

static class Helpers
{
    /// <summary>A table read from grammar text with the formula factory, each "rule=type" set.</summary>
    public static RuleTable Table(string grammar, params string[] types)
    {
        RuleTable table = new RuleTable(new StringReader(grammar), new FormulaFactory());
        foreach (string t in types)
            table.GetRule(t.Split('=')[0]).CompilableType = t.Split('=')[1];
        return table;
    }

    /// <summary>
    /// A number, optionally followed by an operator and another Sum. Because the recursion is on
    /// the right, 1+2-4 nests as 1, +, then 2-4.
    /// </summary>
    public const string Sum = "<<s>> ::= <n> [ <op> <s> ] ; <n> ::= {0123456789} ; <op> ::= '+','-' ;";
    public static readonly string[] SumTypes = { "s=expression", "n=number", "op=operator" };

    public static double Value(RuleTable table, string code)
    {
        return ((FormulaBase)table.Build(new StringReader(code))).Value;
    }

    /// <summary>Picks the action from the item's own edit menu, as an editor does, and runs it.</summary>
    public static bool Act(IEditableItem item, EditActions action, IEditableItem parent, IEditableItem gparent, RuleTable table, RuleClipboard clipboard)
    {
        // The option is found by a Tag equal to the action. The assert makes the test fail when
        // the menu does not offer that action.
        ToolStripItem option = item.EditOptions(parent, gparent, clipboard).FirstOrDefault(o => action.Equals(o.Tag));
        Assert.NotNull(option);
        return item.PerformAction(option, parent, gparent, table, clipboard);
    }

    public static EditActions[] Menu(IEditableItem item, IEditableItem parent, IEditableItem gparent, RuleClipboard clipboard)
    {
        // Entries whose Tag is not an EditActions are skipped.
        return item.EditOptions(parent, gparent, clipboard).Where(o => o.Tag is EditActions).Select(o => (EditActions)o.Tag).ToArray();
    }

    public static Grid NewGrid(int cols, int rows)
    {
        Grid grid = new Grid();
        for (int c = 0; c < cols; c++)
            grid.Columns.Add("C" + c, "C" + c);
        grid.Rows.Add(rows);
        return grid;
    }

    /// <summary>A grid whose column 0 holds the values, one a row, and that computes the formula in column 1.</summary>
    public static double Eval(string formula, params double[] values)
    {
        // There is at least one row, so a formula given no values still has row 0 to sit in.
        Grid grid = NewGrid(2, Math.Max(values.Length, 1));
        for (int r = 0; r < values.Length; r++)
            grid.Rows[r].Cells[0].Value = values[r];
        grid.UpdateFormula(formula, 1, 0);
        return grid.GetFormula(1, 0).Value;
    }

    public static object Cell(Grid grid, int col, int row)
    {
        return grid.Rows[row].Cells[col].Value;
    }

    public static void Protected(object target, string method, params object[] args)
    {
        // Only non-public instance methods are searched. An exception thrown inside the handler
        // reaches the caller wrapped in TargetInvocationException.
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }
}

class RuleClipboard : IRuleItemClipboard
{
    public IRuleItem Data;

    /// <summary>
    /// Reports data whenever Data is not null.
    /// </summary>
    public bool ContainsData { get { return Data != null; } }

    public void SetData(IRuleItem data) { Data = data; }

    public IRuleItem GetData() { return Data; }
}

class Constants : IConstantValueProvider
{
    /// <summary>
    /// Any name other than "_width" gets 3.
    /// </summary>
    public double GetConstantValue(string cname) { return cname == "_width" ? 7 : 3; }
}
