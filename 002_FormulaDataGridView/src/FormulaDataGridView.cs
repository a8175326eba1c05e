/*
 * A DataGridView that attaches parsed formulas to cells and writes their computed results into
 * those cells. A grammar rule table turns formula text into FormulaBase objects, and a dictionary
 * maps each formula to the CellPosition it lives in. Formulas read other cells back through the
 * ICellValueprovider methods. Any cell edit recomputes every formula unless the _updateChanges
 * flag is off. The row and column overrides shift or drop positions so formulas follow their
 * cells. CSV save and load keep formulas as text prefixed with "=".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using BNFUP.Rules;
using GridFormulas;
using GridFormulas.Interfaces;

namespace FormulaDataGridView
{
    public class FormulaDataGridView : DataGridView, ICellValueprovider
    {
        /// <summary>
        /// Read by OnCellValueChanged. UpdateValues and ReadCSV clear it while they write cell
        /// values, so those writes do not call UpdateValues again from inside itself.
        /// </summary>
        private bool _updateChanges = true;
        private string _bnfFile = "";
        private RuleTable _rules = null;
        private TextBox _editor = null;
        /// <summary>
        /// Each formula object is a key, and its position object is changed in place when rows or
        /// columns shift. BuildFormula keeps at most one formula per cell, and every lookup by
        /// position scans the whole dictionary.
        /// </summary>
        private Dictionary<FormulaBase, CellPosition> _frmDictionary = new Dictionary<FormulaBase, CellPosition>();
        /// <summary>
        /// Handed to each formula that BuildFormula creates.
        /// </summary>
        private IConstantValueProvider _ctProvider = null;

        public FormulaDataGridView() : base()
        {
            // The grammar embedded as a resource is the default; setting LanguageFile to a
            // non-empty path replaces it.
            _rules = RuleTable.FromStream(new MemoryStream(Properties.Resources.formulas));
            _rules.Factory = new FormulaFactory();
        }

        [System.ComponentModel.Browsable(false)]
        public IConstantValueProvider CTProvider
        {
            get { return _ctProvider; }
            set
            {
                _ctProvider = value;
                // New formulas get the provider in BuildFormula, so only formulas already built
                // need updating here.
                foreach(FormulaBase f in _frmDictionary.Keys)
                {
                    f.CTProvider = value;
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string LanguageFile
        {
            set 
            {
                _bnfFile = value;
                // A null or empty name is stored, but the current rule table stays in use.
                if (!string.IsNullOrEmpty(value))
                {
                    _rules = RuleTable.FromFile(_bnfFile);
                    _rules.Factory = new FormulaFactory();
                }
            }
            get { return _bnfFile; }
        }

        public TextBox FormulaEditor 
        { 
            get { return _editor; } 
            set { _editor = value; }
        }

        /// <summary>
        /// Returns null when the cell has no formula.
        /// </summary>
        public FormulaBase GetFormula(int col, int row)
        {
            foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
            {
                if (item.Value.Column == col && item.Value.Row == row)
                {
                    return item.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes one header line of column header texts joined by ";", then one line per row,
        /// skipping the new-row line. A formula cell is written as "=" plus its text, an empty cell
        /// as nothing, and any other cell as its value's ToString().
        /// </summary>
        public void SaveCSV(string filename)
        {
            string pString = "";
            string pSep = "";
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(filename);
                foreach (DataGridViewColumn c in this.Columns)
                {
                    pString += pSep + c.HeaderText;
                    pSep = ";";
                }
                sw.WriteLine(pString);
                for(int row=0; row<this.Rows.Count; row++)
                {
                    DataGridViewRow r = this.Rows[row];
                    if (!r.IsNewRow)
                    {
                        pSep = "";
                        pString = "";
                        foreach (DataGridViewCell c in r.Cells)
                        {
                            FormulaBase f = GetFormula(c.ColumnIndex, row);
                            if (f != null)
                            {
                                // The formula text is saved instead of its result, so ReadCSV can
                                // rebuild the formula.
                                pString += pSep + "=" + f.AsString;
                            }
                            else
                            {
                                if (c.Value == null)
                                {
                                    pString += pSep;
                                }
                                else
                                {
                                    pString += pSep + c.Value.ToString();
                                }
                            }
                            pSep = ";";
                        }
                        sw.WriteLine(pString);
                    }
                }
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// The first line defines the columns, and every later line becomes a row. Fields past the
        /// column count are dropped, and a short line leaves its last cells empty. An empty or
        /// missing first line leaves the grid and its formulas unchanged.
        /// </summary>
        public void ReadCSV(string filename)
        {
            string pLine = "";
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(filename);
                pLine = sr.ReadLine();
                if (!string.IsNullOrEmpty(pLine))
                {
                    this.Columns.Clear(); _frmDictionary.Clear();
                    // Values written while loading must not recompute before every row exists.
                    _updateChanges = false;
                    string[] columns = pLine.Split(';');
                    foreach (string c in columns)
                    {
                        this.Columns.Add(new DataGridViewColumn(new DataGridViewTextBoxCell()) { HeaderText = c });
                    }
                    while ((pLine = sr.ReadLine()) != null)
                    {
                        columns = pLine.Split(';');
                        int r = this.Rows.Add(new DataGridViewRow());
                        for (int c = 0; c < Math.Min(this.Rows[r].Cells.Count, columns.Length); c++)
                        {
                            string cell = columns[c];
                            if (cell.StartsWith("="))
                            {
                                try
                                {
                                    // Only registers the formula; its cell gets a value from
                                    // UpdateValues once all lines are read.
                                    BuildFormula(cell.Substring(1), c, r);
                                }
                                catch
                                {
                                    // Text that fails to parse is kept as written, including the
                                    // leading "=".
                                    this.Rows[r].Cells[c].Value = cell;
                                }
                            }
                            else
                            {
                                this.Rows[r].Cells[c].Value = cell;
                            }

                        }
                    }
                    UpdateValues();
                }
            }
            finally
            {
                // Runs even when reading throws, so later edits recompute again.
                _updateChanges = true;
                if (sr != null)
                    sr.Close();
            }
        }

        /// <summary>
        /// Example: two formulas, A reading B's cell and B evaluating to 2, with A first in the
        /// dictionary. Pass 1 computes A from B's old value and sets B to 2. Pass 2 recomputes A
        /// from 2, and B no longer changes. The pass limit is then reached, so the loop stops.
        /// </summary>
        public void UpdateValues()
        {
            try
            {
                _updateChanges = false;
                // Entries are computed in dictionary order, so a formula may read another
                // formula's cell before it is computed. The passes repeat until no value changes,
                // at most once per formula, which settles any chain of formulas.
                bool changed = true;
                for (int pass = 0; changed && pass < _frmDictionary.Count; pass++)
                {
                    changed = false;
                    foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
                    {
                        object value = item.Key.Value;
                        DataGridViewCell cell = this.Rows[item.Value.Row].Cells[item.Value.Column];
                        // Values are compared as objects, so a cell holding the string "2" still
                        // differs from a computed double 2 and is overwritten.
                        if (!value.Equals(cell.Value))
                        {
                            cell.Value = value;
                            changed = true;
                        }
                    }
                }
            }
            finally
            {
                _updateChanges = true;
            }
        }

        /// <summary>
        /// Each selected cell gets its own formula object, built from the same editor text and
        /// bound to that cell's position.
        /// </summary>
        public void UpdateFormula()
        {
            if (_editor != null)
            {
                foreach (DataGridViewCell item in this.SelectedCells)
                {
                    UpdateFormula(_editor.Text, item.ColumnIndex, item.RowIndex);
                }
            }
        }

        /// <summary>
        /// Empty text removes the cell's formula but leaves its last value in the cell. Otherwise
        /// the formula is built and its value written. That write raises OnCellValueChanged, which
        /// recomputes the formulas that read this cell. A parse error from BuildFormula reaches the
        /// caller.
        /// </summary>
        public void UpdateFormula(string formula, int col, int row)
        {
            if (_rules != null)
            {
                if (string.IsNullOrEmpty(formula))
                {
                    FormulaBase f = GetFormula(col, row);
                    if (f != null)
                    {
                        _frmDictionary.Remove(f);
                    }
                }
                else
                {
                    FormulaBase f = BuildFormula(formula, col, row);
                    this.Rows[row].Cells[col].Value = f.Value;
                }
            }
        }

        /// <summary>
        /// Drops every existing formula, then turns each cell whose text starts with "=" into a
        /// formula. Clearing the cell raises OnCellValueChanged, which computes the new formula and
        /// writes its result into that cell. Cells that fail to parse keep their text.
        /// </summary>
        public void BindFormulas()
        {
            Initialize();
            foreach (DataGridViewRow r in this.Rows)
            {
                foreach (DataGridViewCell c in r.Cells)
                {
                    if (c.Value != null)
                    {
                        if(c.Value.ToString().StartsWith("="))
                        {
                            try
                            {
                                BuildFormula(c.Value.ToString().Substring(1), c.ColumnIndex, c.RowIndex);
                                c.Value = "";
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        public void Initialize()
        {
            _frmDictionary.Clear();
        }

        /// <summary>
        /// Parses the text with the rule table and connects the result to this grid and the
        /// constant provider. Any formula already at the cell is removed first, so the position has
        /// only the new one.
        /// </summary>
        private FormulaBase BuildFormula(string formula, int col, int row)
        {
            FormulaBase f = _rules.Build(new StringReader(formula)) as FormulaBase;
            f.CVProvider = this;
            f.CTProvider = _ctProvider;
            FormulaBase old = GetFormula(col, row);
            if (old != null)
            {
                _frmDictionary.Remove(old);
            }
            _frmDictionary[f] = new CellPosition(col, row);
            return f;
        }

        #region ICellValueProvider Members

        /// <summary>
        /// Returns NaN when a formula reads its own cell, when the cell is empty, or when its text
        /// is not a number under the current culture. For example, "3" gives 3 and "abc" gives NaN.
        /// A caller not in the dictionary skips the self-reference check.
        /// </summary>
        public double GetCellValue(FormulaBase fcaller, int col, int row)
        {
            CellPosition fpos = null;
            if (_frmDictionary.ContainsKey(fcaller))
            {
                fpos = _frmDictionary[fcaller];
            }
            if (fpos != null && fpos.Row == row && fpos.Column == col)
            {
                return double.NaN;
            }
            double value = double.NaN;
            if (Rows[row].Cells[col].Value != null)
            {
                if (!double.TryParse(Rows[row].Cells[col].Value.ToString(), out value))
                {
                    value = double.NaN;
                }
            }
            return value;
        }

        /// <summary>
        /// Throws ArgumentException carrying the formula text when the formula is not registered.
        /// </summary>
        public int GetColumn(FormulaBase fcaller)
        {
            if (_frmDictionary.ContainsKey(fcaller))
            {
                return _frmDictionary[fcaller].Column;
            }
            else
                throw new ArgumentException(fcaller.AsString);
        }

        /// <summary>
        /// Works like GetColumn, returning the row instead.
        /// </summary>
        public int GetRow(FormulaBase fcaller)
        {
            if (_frmDictionary.ContainsKey(fcaller))
            {
                return _frmDictionary[fcaller].Row;
            }
            else
                throw new ArgumentException(fcaller.AsString);
        }

        #endregion

        protected override void OnCellClick(DataGridViewCellEventArgs e)
        {
            base.OnCellClick(e);
            // Header clicks arrive with index -1 and are ignored by this check.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && e.RowIndex < this.Rows.Count && e.ColumnIndex < this.Columns.Count)
            {
                if (_editor != null)
                {
                    // Cleared first, so clicking a cell without a formula shows empty text.
                    _editor.Text = "";
                    foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
                    {
                        if (item.Value.Column==e.ColumnIndex && item.Value.Row==e.RowIndex)
                            _editor.Text = item.Key.AsString;
                    }
                }
            }
        }

        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            base.OnCellValueChanged(e);
            // When enabled, every cell edit recomputes all formulas.
            if(_updateChanges)
            {
                UpdateValues();
            }
        }

        /// <summary>
        /// Formulas at or right of the inserted column move one column right. No recompute is
        /// needed because their cells move with them.
        /// </summary>
        protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
        {
            base.OnColumnAdded(e);
            foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
            {
                if(item.Value.Column>= e.Column.Index)
                    item.Value.Column++;
            }            
        }

        /// <summary>
        /// Formulas in the removed column are dropped, and those to its right move one column left.
        /// A new dictionary is built because entries cannot be removed while the old one is
        /// enumerated.
        /// </summary>
        protected override void OnColumnRemoved(DataGridViewColumnEventArgs e)
        {
            base.OnColumnRemoved(e);
            Dictionary<FormulaBase, CellPosition> news = new Dictionary<FormulaBase, CellPosition>();
            foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
            {
                if (item.Value.Column > e.Column.Index)
                {
                    item.Value.Column--; news.Add(item.Key, item.Value);
                }
                else if (item.Value.Column < e.Column.Index)
                { news.Add(item.Key, item.Value); }
            }
            _frmDictionary = news;
            // Formulas that read cells by position may now see different cells, so all values are
            // recomputed.
            UpdateValues();
        }

        /// <summary>
        /// Formulas at or below the insertion index move down by the number of rows added.
        /// </summary>
        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);
            foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
            {
                if (item.Value.Row >= e.RowIndex)
                    item.Value.Row+=e.RowCount;
            }            
        }

        /// <summary>
        /// Example: removing 2 rows at index 3 keeps a formula on row 2, drops one on row 4, and
        /// moves one on row 5 up to row 3.
        /// </summary>
        protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
        {
            base.OnRowsRemoved(e);
            Dictionary<FormulaBase, CellPosition> news = new Dictionary<FormulaBase, CellPosition>();
            foreach (KeyValuePair<FormulaBase, CellPosition> item in _frmDictionary)
            {
                if (item.Value.Row >= e.RowIndex+e.RowCount)
                {
                    item.Value.Row-=e.RowCount; news.Add(item.Key, item.Value);
                }
                else if (item.Value.Row < e.RowIndex)
                { news.Add(item.Key, item.Value); }
            }
            _frmDictionary = news;
            // Mono removes and adds back the new-row line while it removes a column, before
            // OnColumnRemoved has shifted the positions. That line holds no values, so its removal
            // recomputes nothing.
            if (!AllowUserToAddRows || e.RowIndex < Rows.Count)
                UpdateValues();
        }
    }
}
