/*
 * Exercises FormulaDataGridView as a control. The tests place formulas from text or from an editor
 * box, clear and reinitialise the grid, recompute when cells change, show a clicked cell's
 * formula, save and load CSV, turn '='-prefixed text into formulas, keep formulas attached to
 * their cells as rows and columns move, load another grammar, and feed in constants. GetFormula
 * and UpdateFormula take the column first, then the row, and the cell's Value holds the computed
 * result.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;
using Grid = FormulaDataGridView.FormulaDataGridView;

public class GridTests
{
    [Fact]
    public void UpdateFormulaFromTextAndFromTheEditor()
    {
        Grid grid = Helpers.NewGrid(2, 2);
        grid.UpdateFormula("1+1", 0, 0);
        Assert.Equal(2.0, Helpers.Cell(grid, 0, 0));
        // Called without arguments, UpdateFormula applies the editor's text to the selected cells,
        // so both (0,1) and (1,1) get 3*3.
        grid.FormulaEditor = new TextBox { Text = "3*3" };
        grid.ClearSelection();
        grid.Rows[1].Cells[0].Selected = true;
        grid.Rows[1].Cells[1].Selected = true;
        grid.UpdateFormula();
        Assert.Equal("3*3", grid.GetFormula(0, 1).AsString);
        Assert.Equal(9.0, Helpers.Cell(grid, 1, 1));
        // Empty text removes a cell's formula.
        grid.UpdateFormula("", 0, 1);
        Assert.Null(grid.GetFormula(0, 1));
        // Initialize drops every formula.
        grid.Initialize();
        Assert.Null(grid.GetFormula(0, 0));
        Assert.Null(grid.GetFormula(1, 1));
    }

    [Fact]
    public void ValuesRecomputeWhenACellChanges()
    {
        Grid grid = Helpers.NewGrid(2, 1);
        grid.UpdateFormula("[0:0]*2", 1, 0);
        // Writing to a referenced cell recomputes the formulas that depend on it, with no further
        // call.
        grid.Rows[0].Cells[0].Value = 4;
        Assert.Equal(8.0, Helpers.Cell(grid, 1, 0));
    }

    [Fact]
    public void ClickingACellShowsItsFormula()
    {
        Grid grid = Helpers.NewGrid(2, 2);
        TextBox editor = new TextBox { Text = "old" };
        grid.FormulaEditor = editor;
        grid.UpdateFormula("1+2", 1, 1);
        // The grid is hosted in a shown form so that cell display rectangles are real. Each click
        // invokes the protected mouse handlers by reflection, 5 pixels inside the cell.
        using (Form form = new Form())
        {
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            form.Show();
            Action<int, int> click = (col, row) =>
            {
                System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(col, row, false);
                Helpers.Protected(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
                Helpers.Protected(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
            };
            click(1, 1);
            Assert.Equal("1+2", editor.Text);
            click(0, 0);
            // Clicking a cell with no formula empties the editor.
            Assert.Equal("", editor.Text);
        }
    }

    [Fact]
    public void CsvKeepsValuesAndFormulas()
    {
        Grid grid = Helpers.NewGrid(2, 2);
        grid.Rows[0].Cells[0].Value = "1.5";
        grid.Rows[1].Cells[0].Value = "text";
        grid.UpdateFormula("[0:0]*2", 1, 0);
        string path = Path.GetTempFileName();
        grid.SaveCSV(path);
        // The CSV uses ';' as separator and a header of column names. Plain cells are written as
        // their values, and formula cells as '=' followed by the formula text.
        Assert.Equal(new[] { "C0;C1", "1.5;=[0:0]*2", "text;" }, File.ReadAllLines(path));
        Grid loaded = new Grid();
        loaded.ReadCSV(path);
        Assert.Equal("[0:0]*2", loaded.GetFormula(1, 0).AsString);
        // The formula is recomputed from the loaded 1.5, giving 3, while plain text stays a
        // string.
        Assert.Equal(3.0, Helpers.Cell(loaded, 1, 0));
        Assert.Equal("text", Helpers.Cell(loaded, 0, 1));
        File.Delete(path);
    }

    [Fact]
    public void CsvFormulaReadingRowsFurtherDown()
    {
        string path = Path.GetTempFileName();
        // The formula in row 0 reads rows 1 to 3, which come after it in the file. The sum of 1 to
        // 4 is 10, and [1:3] is [0:2]*2 = 6, for 16 in total.
        File.WriteAllLines(path, new[] { "A;B", "1;=sum([0:0],[0:3])+[1:3]", "2;", "3;", "4;=[0:2]*2" });
        Grid grid = Helpers.NewGrid(1, 1);
        grid.UpdateFormula("1+1", 0, 0);
        grid.ReadCSV(path);
        // Plain values loaded from the file stay strings.
        Assert.Equal("4", Helpers.Cell(grid, 0, 3));
        Assert.Equal(16.0, Helpers.Cell(grid, 1, 0));
        File.Delete(path);
    }

    [Fact]
    public void BindFormulasTurnsEqualsTextIntoFormulas()
    {
        Grid grid = Helpers.NewGrid(2, 1);
        grid.Rows[0].Cells[0].Value = "=2+3";
        grid.Rows[0].Cells[1].Value = "=2+";
        // Text that fails to compile stays as it was, and no formula is attached.
        grid.BindFormulas();
        Assert.Equal("2+3", grid.GetFormula(0, 0).AsString);
        Assert.Equal(5.0, Helpers.Cell(grid, 0, 0));
        Assert.Null(grid.GetFormula(1, 0));
        Assert.Equal("=2+", Helpers.Cell(grid, 1, 0));
    }

    [Fact]
    public void FormulasFollowRowsAndColumns()
    {
        Grid grid = Helpers.NewGrid(2, 2);
        grid.UpdateFormula("1+1", 1, 1);
        // Inserting two rows at 0 moves the formula from row 1 to row 3, and a new column at 0
        // then moves it to column 2.
        grid.Rows.Insert(0, 2);
        Assert.NotNull(grid.GetFormula(1, 3));
        grid.Columns.Insert(0, new DataGridViewTextBoxColumn());
        Assert.NotNull(grid.GetFormula(2, 3));
        grid.Rows.RemoveAt(0);
        grid.Columns.RemoveAt(0);
        Assert.Equal("1+1", grid.GetFormula(1, 2).AsString);
        // Removing the formula's row removes the formula too.
        grid.Rows.RemoveAt(2);
        Assert.Null(grid.GetFormula(1, 2));
    }

    [Fact]
    public void RemovingAColumnBeforeAFormulaInTheLastColumn()
    {
        Grid grid = Helpers.NewGrid(3, 1);
        grid.Rows[0].Cells[1].Value = "x";
        grid.UpdateFormula("2+2", 2, 0);
        // The formula in the last column and the value in the middle column both shift left by
        // one.
        grid.Columns.RemoveAt(0);
        Assert.Equal("2+2", grid.GetFormula(1, 0).AsString);
        Assert.Equal("x", Helpers.Cell(grid, 0, 0));
        Assert.Equal(4.0, Helpers.Cell(grid, 1, 0));
    }

    [Fact]
    public void LanguageFileLoadsAnotherGrammar()
    {
        string path = Path.GetTempFileName();
        using (FileStream stream = File.Create(path))
            new BinaryFormatter().Serialize(stream, Helpers.Table(Helpers.Sum, Helpers.SumTypes));
        Grid grid = Helpers.NewGrid(1, 1);
        grid.LanguageFile = path;
        Assert.Equal(path, grid.LanguageFile);
        grid.UpdateFormula("1+2", 0, 0);
        Assert.Equal(3.0, Helpers.Cell(grid, 0, 0));
        // The loaded grammar knows only '+' and '-', so 2*3 fails to compile.
        Assert.ThrowsAny<Exception>(() => grid.UpdateFormula("2*3", 0, 0));
        File.Delete(path);
    }

    [Fact]
    public void ConstantProviderFeedsWidthAndHeight()
    {
        Grid grid = Helpers.NewGrid(1, 2);
        grid.UpdateFormula("_width*2", 0, 0);
        // Constants gives 7 for _width and 3 for any other name. Existing formulas pick up the
        // provider after UpdateValues (7*2 = 14), and new formulas use it at once.
        grid.CTProvider = new Constants();
        grid.UpdateValues();
        Assert.Equal(14.0, Helpers.Cell(grid, 0, 0));
        grid.UpdateFormula("_height", 0, 1);
        Assert.Equal(3.0, Helpers.Cell(grid, 0, 1));
    }
}
