/*
 * Checks the formula language that a grid compiles with its embedded grammar. Most cases go
 * through Helpers.Eval, which places one formula in a fresh grid and reads back its value. The
 * cases cover precedence, grouping and sign, '.' and ',' as decimal marks, range and math
 * functions, constants, position variables, cell references, and the round trip from a formula's
 * AsString back to an equal formula.
 */
using System;
using System.Drawing;
using GridFormulas;
using Xunit;
using Grid = FormulaDataGridView.FormulaDataGridView;

public class FormulaTests
{
    [Fact]
    public void NewGridCompilesWithItsEmbeddedGrammar()
    {
        Grid grid = Helpers.NewGrid(1, 1);
        grid.UpdateFormula("2*3+4", 0, 0);
        Assert.Equal(10.0, Helpers.Cell(grid, 0, 0));
    }

    [Fact]
    public void Arithmetic()
    {
        Assert.Equal(10, Helpers.Eval("2*3+4"));
        Assert.Equal(-10, Helpers.Eval("2-3*4"));
        Assert.Equal(9, Helpers.Eval("(1+2)*3"));
        Assert.Equal(3, Helpers.Eval("1 + 2"));
        Assert.Equal(3, Helpers.Eval("1.5*2"));
        Assert.Equal(3, Helpers.Eval("1,5*2"));
        // 2^3^2 gives 64, so ^ groups left: (2^3)^2 = 64, not 2^9 = 512.
        Assert.Equal(64, Helpers.Eval("2^3^2"));
        Assert.Equal(-6, Helpers.Eval("-(2*3)"));
        Grid grid = Helpers.NewGrid(1, 1);
        grid.UpdateFormula("-5", 0, 0);
        // A leading minus on a literal compiles to a single Number whose value is -5.
        Assert.Equal(-5, Assert.IsType<Number>(grid.GetFormula(0, 0)).Value);
    }

    [Fact]
    public void LongChainsOfOnePrecedenceGroupLeft()
    {
        // Equal operators group left. Grouping right would turn 10-1-1-1-1-1 into 9 instead of 5.
        Assert.Equal(5, Helpers.Eval("10-1-1-1-1-1"));
        Assert.Equal(1, Helpers.Eval("64/2/2/2/2/2/2"));
        Assert.Equal(-3, Helpers.Eval("1-2+3-4+5-6"));
    }

    [Fact]
    public void MinusOfANegativeNumber()
    {
        Assert.Equal(5, Helpers.Eval("-(-5)"));
    }

    [Fact]
    public void RangeAndMathFunctions()
    {
        Grid grid = Helpers.NewGrid(3, 3);
        // Columns 0 and 1 hold 1 + 3c + r, that is 1, 2, 3 and 4, 5, 6 down rows 0 to 2. The
        // formula sits at column 2, row 0, outside the range, and [col:row] addressing makes
        // [0:0],[1:2] cover all six cells.
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 2; c++)
                grid.Rows[r].Cells[c].Value = 1 + c * 3 + r;
        Func<string, double> eval = text => { grid.UpdateFormula(text, 2, 0); return grid.GetFormula(2, 0).Value; };
        Assert.Equal(21, eval("sum([0:0],[1:2])"));
        Assert.Equal(720, eval("prod([0:0],[1:2])"));
        Assert.Equal(3.5, eval("avg([0:0],[1:2])"));
        Assert.Equal(1, eval("min([0:0],[1:2])"));
        Assert.Equal(6, eval("max([0:0],[1:2])"));
        // var and sd divide the squared deviations from 3.5, which total 17.5, by 6, giving
        // 2.91667. svar and ssd divide by 5 instead, giving 3.5.
        Assert.Equal(2.91667, eval("var([0:0],[1:2])"));
        Assert.Equal(1.70783, eval("sd([0:0],[1:2])"));
        Assert.Equal(3.5, eval("svar([0:0],[1:2])"));
        Assert.Equal(1.87083, eval("ssd([0:0],[1:2])"));
        Assert.Equal(4, eval("sqrt(16)"));
        Assert.Equal(1, eval("ln(_e)"));
        Assert.Equal(2, eval("log(100)"));
        Assert.Equal(1, eval("sin(_pi/2)"));
        Assert.Equal(-1, eval("cos(_pi)"));
        Assert.Equal(1, eval("tan(_pi/4)"));
        Assert.Equal(1, eval("exp(0)"));
        Assert.Equal(3, eval("abs(-3)"));
        Assert.Equal(2, eval("ceil(1.2)"));
        Assert.Equal(1, eval("floor(1.8)"));
    }

    [Fact]
    public void ConstantsPositionsAndCellReferences()
    {
        Grid grid = Helpers.NewGrid(3, 3);
        Func<string, double> eval = text => { grid.UpdateFormula(text, 1, 2); return grid.GetFormula(1, 2).Value; };
        Assert.Equal(Math.PI, eval("_pi"));
        Assert.Equal(Math.E, eval("_e"));
        Assert.InRange(eval("_rand"), 0, 1);
        // Without a constant provider, _width yields NaN.
        Assert.Equal(double.NaN, eval("_width"));
        // The formula cell is column 1, row 2, so col*10+row = 12.
        Assert.Equal(12, eval("col*10+row"));
        grid.Rows[1].Cells[1].Value = 5;
        Assert.Equal(10, eval("[col:row-1]*2"));
        // An empty cell reads as 0.
        Assert.Equal(0, eval("[0:0]"));
    }

    [Fact]
    public void AsStringCompilesBackAndCellReferencesListTheReadCells()
    {
        Grid grid = Helpers.NewGrid(3, 3);
        grid.Rows[1].Cells[0].Value = 3;
        // Each formula is compiled and written back through AsString. That text is compiled again
        // and must give the same text and the same value.
        foreach (string text in new[] { "(1+2)*-[0:1]^2", "sum([0:0],[1:1])/_pi-sqrt(abs(-4))", "row-col*2.5" })
        {
            grid.UpdateFormula(text, 2, 2);
            string written = grid.GetFormula(2, 2).AsString;
            double value = grid.GetFormula(2, 2).Value;
            grid.UpdateFormula(written, 2, 2);
            Assert.Equal(written, grid.GetFormula(2, 2).AsString);
            Assert.Equal(value, grid.GetFormula(2, 2).Value);
        }
        grid.UpdateFormula("[0:1]+sum([0:0],[1:1])", 2, 2);
        // The direct [0:1] comes first, then every cell of the range as Point(col, row), column by
        // column. The repeat of (0,1) is kept.
        Assert.Equal(new[] { new Point(0, 1), new Point(0, 0), new Point(0, 1), new Point(1, 0), new Point(1, 1) },
            grid.GetFormula(2, 2).CellReferences);
    }
}
