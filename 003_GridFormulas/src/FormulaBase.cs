using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BNFUP;
using BNFUP.Interfaces;
using GridFormulas.Interfaces;

namespace GridFormulas
{
    [Serializable]
    public abstract class FormulaBase : ICompilableObject
    {
        /// <summary>
        /// Value Numeric representative of the element
        /// </summary>
        public abstract double Value { get; set; }
        /// <summary>
        /// String representation of the subexpression
        /// </summary>
        public abstract String AsString { get; }

        #region Attributes
        /// <summary>
        /// Set on the whole tree by FormulaFactory.Object so that the cell provider knows which
        /// formula is asking.
        /// </summary>
        protected FormulaBase _root = null;
        protected string _text = "";
        /// <summary>
        /// Providers are skipped during serialization and must be set again after deserializing.
        /// </summary>
        [NonSerialized]
        protected ICellValueprovider _cvProvider=null;
        [NonSerialized]

        protected IConstantValueProvider _ctProvider = null;
        #endregion
        #region ConstructorsDestructors
        public FormulaBase()
        {
        }
        #endregion
        #region Interface ICompilable
        //Root of the expression-tree in memory
        public virtual FormulaBase Root { get => _root; set => _root = value; }
        //returns all the cellreferences in the expression
        public virtual IEnumerable<Point> CellReferences { get { yield break; } }
        //connection with the spreadsheet
        public virtual ICellValueprovider CVProvider { get => _cvProvider; set => _cvProvider = value; }
        //connection with the constant values
        public virtual IConstantValueProvider CTProvider { get => _ctProvider; set => _ctProvider = value; }
        //print
        public virtual String Text { get => _text;set => _text = value; }

        //Compiler functions
        public virtual bool AddItem(ICompilableObject item)
        {
            // Leaf elements take no children.
            return false;
        }

        /// <summary>
        /// Leaves are already simplest; composite nodes override this and may return a different
        /// node to replace themselves.
        /// </summary>
        public virtual ICompilableObject Simplify()
        {
            return this;
        }
        //Test of a subexpression
        public virtual void Test(Form parent)
        {
        }
        #endregion

    }
}
