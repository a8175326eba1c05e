/*
 * Holds one node of an arithmetic expression tree: a left operand, an optional operator and an
 * optional right operand, where a lone operator with a single operand acts as a prefix operator
 * such as unary minus. The parser fills the three slots through AddItem, and each accepted item
 * triggers GroupLeft, which rotates right-nested chains of equal-precedence operators so they
 * evaluate from left to right. Simplify then collapses wrapper nodes and folds negated numbers.
 * After that, the Root and provider setters push shared context down the tree for Value to use
 * when it evaluates recursively.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BNFUP.Interfaces;
using GridFormulas.Interfaces;

namespace GridFormulas
{
    [Serializable]
    public class Formula : FormulaBase
    {
        #region Recognition components     
        /// <summary>
        /// Left operand, and also the only operand of a prefix-operator node or a wrapper node.
        /// </summary>
        private FormulaBase _exp1 = null;
        private FormulaBase _exp2 = null;
        /// <summary>
        /// Set alone with _exp1 for a prefix operator, or between both operands for a binary one.
        /// </summary>
        private Operator _op = null;
        #endregion
        #region Attributes
        //indicates parenthesis on a subexpression
        public bool Parenthesis { get; set; }

        //when the root is setted we must to add this value to the children
        public override FormulaBase Root
        {
            get => base.Root;
            set
            {
                base.Root = value;
                // Only operands already attached receive the value, so nodes created later, such
                // as those built by GroupLeft, get it only when Root is set again from above.
                if (_exp1 != null)
                    _exp1.Root = value;
                if (_exp2 != null)
                    _exp2.Root = value;
            }
        }
        public override IEnumerable<Point> CellReferences
        {
            get
            {
                // References from the left operand come before those from the right operand; the
                // operator contributes none, and missing operands are skipped.
                var refs = new List<Point>();
                if (_exp1!=null)
                {
                    foreach (var item in _exp1.CellReferences)
                    {
                        refs.Add(item);
                    }
                }
                if (_exp2!=null)
                {
                    foreach (var item in _exp2.CellReferences)
                    {
                        refs.Add(item);
                    }
                }
                foreach (var item in refs)
                {
                    yield return item;
                }

            }
        }
        //when the cell value provider is setted we must to add this value to the children
        public override ICellValueprovider CVProvider
        {
            get => base.CVProvider;
            set
            {
                base.CVProvider = value;
                if (_exp1 != null)
                    _exp1.CVProvider = value;
                if (_exp2 != null)
                    _exp2.CVProvider = value;
            }
        }
        //when the constant value provider is setted we must to add this value to the children
        public override IConstantValueProvider CTProvider
        {
            get => base.CTProvider;
            set
            {
                base.CTProvider = value;
                if (_exp1 != null)
                    _exp1.CTProvider = value;
                if (_exp2 != null)
                    _exp2.CTProvider = value;
            }
        }



        #endregion
        #region ConstructorsAndDestructors
        public Formula() : base() { }
        #endregion
        #region Methods
        /// <summary>
        /// Return the first operand for 0 and the second operand
        /// for any other value
        /// </summary>
        /// <param name="n">0 or 1</param>
        /// <returns>operand</returns>
        public FormulaBase Operand(int n)
        {
            if (n == 0)
                return _exp1;
            return _exp2;
        }
        #region RelationalOperators
        //Order operands
        private void GroupLeft()
        {
            // Rewrites a op1 (b op2 c) as (a op1 b) op2 c when both operators share a precedence
            // and the right side is not bracketed. For example, 8-3-2 evaluates as (8-3)-2=3
            // rather than 8-(3-2)=7. The new left part is regrouped too, so longer chains such as
            // 10-1-1-1-1-1 stay grouped to the left.
            if (_exp1 != null && _op != null && _exp2 != null && _exp2 is Formula)
            {
                var exp = _exp2 as Formula;
                // A bracketed right side is kept as it is, so 8-(3-2) still evaluates to 7.
                if (!exp.Parenthesis)
                    if (exp._op != null)
                    {
                        if (exp._exp2 != null)
                        {
                            // Only equal precedence values trigger the rotation; when they differ,
                            // the right-nested tree is left unchanged.
                            if (this._op.Precedence == exp._op.Precedence)
                            {
                                // The new left node starts with Parenthesis false and with no Root
                                // or providers; those reach it only when an owning node's setters
                                // run afterwards.
                                var l = new Formula();
                                l._exp1 = this._exp1;
                                l._op = this._op;
                                l._exp2 = exp._exp1;
                                l.GroupLeft();
                                _exp1 = l;
                                _op = exp._op;
                                _exp2 = exp._exp2;
                            }
                        }
                    }
            }
        }
        #endregion
        #endregion
        #region FormulaBase
        /// <summary>
        /// Adds checking and operators priority reordering
        /// </summary>
        public override bool AddItem(ICompilableObject item)
        {
            bool b = false;
            // Slots are tried in order: the first FormulaBase goes to _exp1, the first Operator to
            // _op, and a later FormulaBase to _exp2. An Operator arriving before any operand is
            // stored as a prefix operator, and an item that fits no empty slot is refused with
            // false.
            if (_exp1 == null && (item is FormulaBase))
            {
                this._exp1 = item as FormulaBase;
                b = true;
            }
            else
          if (_op == null && (item is Operator))
            {
                this._op = item as Operator;
                b = true;
            }
            else
          if (_exp2 == null && (item is FormulaBase))
            {
                this._exp2 = item as FormulaBase;
                b = true;
            }
            if (b)
            {
                // Regrouping after every accepted item keeps the chain grouped to the left while
                // it is being built.
                GroupLeft();
            }
            return b;
        }
        /// <summary>
        /// If is possible, the formula must be simplified
        /// </summary>
        public override ICompilableObject Simplify()
        {
            if (_exp1 != null) //the first expression is mandatory
            {
                // Operands are simplified bottom-up, so a child that is only a wrapper has already
                // been collapsed before this node is examined.
                _exp1 = _exp1.Simplify() as FormulaBase;
                // A node with only a left operand is a wrapper. A Formula operand is lifted into
                // this node, keeping brackets if either node had them, and any other operand
                // replaces the wrapper outright, so an expression holding just the number 5
                // simplifies to that Number.
                if (_exp2 == null && _op == null)
                {
                        if (_exp1 is Formula)
                        {
                            var f = _exp1 as Formula;
                            _exp2 = f._exp2;
                            _op = f._op;
                            _exp1 = f._exp1;
                            this.Parenthesis = this.Parenthesis || f.Parenthesis;
                        }
                    else return _exp1;
                }
                else
                if (_exp2 != null)
                    _exp2 = _exp2.Simplify() as FormulaBase;
                else
                if (_op!=null)//Negative constants
                    if (_op.Text=="-") 
                    {
                        if (_exp1 is Number)
                        {
                            _exp1.Text = _exp1.Text.StartsWith("-") ? _exp1.Text.Substring(1) : "-" + _exp1.Text;
                            return _exp1;
                        }
                    }
                // Lifting a child's slots into this node can expose a new equal-precedence chain,
                // so grouping runs again.
                GroupLeft();
            }
            return this;
        }

        public override double Value
        {
            get
            {
                // With no right operand, the node either applies a prefix operator to one value or
                // passes the value through; otherwise the operator combines both operand values.
                if (_exp2 == null)
                {
                    if (_op!=null)
                        return _op.Operate(_exp1.Value);
                    return _exp1.Value;
                }
                else
                    return _op.Operate(_exp1.Value, _exp2.Value);
            }
            // Assignments are ignored; the value is always computed from the operands.
            set { }
        }
        public override string AsString
        {
            // Brackets are added only when Parenthesis is set; for example, a bracketed 1+2
            // renders as "(1+2)", and a prefix operator's text is placed before its operand, as in
            // "-x".
            get
            {
                if (_exp1 == null)
                    return "";
                else
                {
                    if (_exp2 == null)
                    {
                        if (_op != null)
                            return ((Parenthesis) ? "(" : "") + _op.Text + _exp1.AsString + ((Parenthesis) ? ")" : "");
                        return ((Parenthesis) ? "(" : "") + _exp1.AsString + ((Parenthesis) ? ")" : "");
                    }
                    return ((Parenthesis) ? "(" : "") + _exp1.AsString + _op.Text + _exp2.AsString + ((Parenthesis) ? ")" : "");
                }
            }
        }

        /// <summary>
        /// Produces a debugging form that prefixes each node with its type name and separates the
        /// parts with spaces.
        /// </summary>
        public override string ToString()
        {
            if (_exp1 == null)
                return this.GetType().ToString();
            else
            {
                if (_exp2 == null)
                {
                    if (_op != null)
                        return this.GetType().ToString() + ((Parenthesis) ? " (" : " ") + _op.ToString() + " " + _exp1.ToString() + ((Parenthesis) ? ")" : "");
                    return this.GetType().ToString() + ((Parenthesis) ? " (" : " ") + _exp1.ToString() + ((Parenthesis) ? ")" : "");
                }
                return this.GetType().ToString() + ((Parenthesis) ? " (" : " ") + _exp1.ToString() + " " + _op.ToString() + " " + _exp2.ToString() + ((Parenthesis) ? ")" : "");
            }
        }

        #endregion
    }
}
