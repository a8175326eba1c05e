using System;
using System.IO;
using System.Windows.Forms;

namespace FormulaGrid
{
    /// <summary>
    /// A window with a FormulaDataGridView and a text box as its FormulaEditor. Enter in the text
    /// box sets the formula of the selected cells, and a formula that does not compile shows its
    /// error. A CSV path given on the command line is loaded at start, when the file exists, and
    /// saved back with Ctrl+S.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : null;
            FormulaDataGridView.FormulaDataGridView grid = new FormulaDataGridView.FormulaDataGridView { Dock = DockStyle.Fill };
            TextBox editor = new TextBox { Dock = DockStyle.Top };
            grid.FormulaEditor = editor;
            if (path != null && File.Exists(path))
                grid.ReadCSV(path);
            else
            {
                foreach (string name in new string[] { "A", "B", "C", "D" })
                    grid.Columns.Add(name, name);
                grid.Rows.Add(5);
            }
            editor.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    try
                    {
                        grid.UpdateFormula();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "FormulaGrid");
                    }
                    e.SuppressKeyPress = true;
                }
            };
            Form form = new Form { Text = "FormulaGrid " + path, KeyPreview = true, Width = 640, Height = 400 };
            form.KeyDown += (sender, e) =>
            {
                if (e.Control && e.KeyCode == Keys.S && path != null)
                {
                    grid.SaveCSV(path);
                    e.SuppressKeyPress = true;
                }
            };
            form.Controls.Add(grid);
            form.Controls.Add(editor);
            Application.Run(form);
        }
    }
}
