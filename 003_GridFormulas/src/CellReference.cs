/*
 * Represents a reference to one grid cell whose column and row are themselves subformulas, so both
 * coordinates are computed rather than fixed. A parser feeds it two child formulas through
 * AddItem: the first becomes the column and the second the row. The Root and provider setters then
 * push their values down to those children. When it is evaluated, the children's values are
 * truncated to integers and the cell value provider is asked for that cell. CellReferences reports
 * this cell plus any cells the coordinate formulas themselves read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BNFUP.Interfaces;
using GridFormulas.Interfaces;

namespace GridFormulas
{
    [Serializable]
    public class CellReference : FormulaBase
    {
        #region RecognitionComponents
        /// <summary>
        /// Filled by the first accepted AddItem call; its value, cast to int, is the column index.
        /// </summary>
        private FormulaBase _column = null;
        /// <summary>
        /// Filled by the second accepted AddItem call; its value, cast to int, is the row index.
        /// </summary>
        private FormulaBase _row = null;
        #endregion
        #region Attributes  
        //when the root is setted we must to add this value to the children
        public override FormulaBase Root
        {
            get => base.Root;
            set
            {
                base.Root = value;
                // Only children already added receive the root, so Root must be set after both
                // coordinates have been added, as the factory does once the tree is complete.
                if (_column != null)
                    _column.Root = value;
                if (_row != null)
                    _row.Root = value;
            }
        }
        public override IEnumerable<Point> CellReferences
        {
            get
            {
                // This cell's own coordinates come first, followed by any cells the column and row
                // formulas refer to; for example, a reference whose row is itself a cell reference
                // yields two points.
                var refs = new List<Point>()
                {
                    new Point(Column,Row)
                };
                foreach (var item in _column.CellReferences)
                {
                    refs.Add(item);
                }
                foreach (var item in _row.CellReferences)
                {
                    refs.Add(item);
                }
                foreach (var item in refs)
                {
                    yield return item;
                }
            }
        }
        public int Column
        {
            get
            {
                // The cast truncates toward zero, so a column formula evaluating to 2.9 selects
                // column 2.
                if (_column!=null) return (int)_column.Value;
                else
                    throw new Exception("Uninitialized object");
            }
        }
        public int Row
        {
            get
            {
                if (_row!=null) return (int)_row.Value;
                else
                    throw new Exception("Uninitialized object");
            }
        }
        //when the cell value provider is setted we must to add this value to the children
        public override ICellValueprovider CVProvider
        {
            get => base.CVProvider;
            set
            {
                base.CVProvider = value;
                // As with Root, only coordinates already added receive the provider, so it must be
                // assigned after the reference is fully built.
                if (_column != null)
                    _column.CVProvider = value;
                if (_row != null)
                    _row.CVProvider = value;
            }
        }
        //when the constant value provider is setted we must to add this value to the children
        public override IConstantValueProvider CTProvider
        {
            get => base.CTProvider;
            set
            {
                base.CTProvider = value;
                if (_column != null)
                    _column.CTProvider = value;
                if (_row != null)
                    _row.CTProvider = value;
            }
        }
        #endregion
        #region ConstructorsAndDestructors
        public CellReference() : base() { }
        #endregion
        #region Methods
        public override bool AddItem(ICompilableObject item)
        {
            bool b = false;
            // Slots fill in order: the first FormulaBase becomes the column and the second the
            // row. Any item after that, or any item that is not a FormulaBase, is refused with
            // false.
            if(_column==null)
            {
                if ((item is FormulaBase))
                {
                    this._column = item as FormulaBase;
                    b = true;
                }
            }
            else
            {
                if (_row==null)
                {
                    if ((item is FormulaBase))
                    {
                        this._row = item as FormulaBase;
                        b = true;
                    }
                }
            }
            return b;
        }
        #endregion
        #region FormulaBase
        public override double Value
        {
            get
            {
                // Until the provider and both coordinates are present the reference has no value
                // and yields NaN; once they are, a NaN returned by the provider for the cell is
                // reported as 0.
                if (_cvProvider!=null && _column!=null && _row!=null)
                {
                    var temp = _cvProvider.GetCellValue(_root, this.Column, this.Row);
                    if (double.IsNaN(temp))
                        return 0;
                    else
                        return temp;
                }
                return double.NaN;
            }
            // Assignments are ignored; the value always comes from the provider.
            set { }
        }
        /// <summary>
        /// Renders column 2 and row 3 as "[2:3]"; while the row is still missing the text ends in
        /// ",..." with no closing bracket, and with no column it is empty.
        /// </summary>
        public override string AsString => (_column == null) ? "" : ("[" + _column.AsString + ((_row == null) ? ",..." : (":" + _row.AsString + "]")));
        public override string ToString()
        {
            if (_column == null)
                return this.GetType().ToString();
            else
            {
                if (_row == null)
                    return this.GetType().ToString() + "[" + _column.ToString() + ",...";
                else
                    return this.GetType().ToString() + "[" + _column.ToString() + ": " + _row.ToString()+"]";
            }
        }
        #endregion

    }
}
