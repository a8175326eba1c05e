/*
 * Builds formula nodes by type name for the parser and hands back the finished, simplified
 * expression tree. The first expression node created after construction or Init becomes the tree's
 * root. Reading Object simplifies that root and makes the result its own Root, which the
 * overridden setters spread to every descendant.
 */
using System;
using BNFUP;
using BNFUP.Interfaces;

namespace GridFormulas
{
    public class FormulaFactory : ICompilableObjectFactory
    {
        #region Attributes
        private Formula _exproot=null;
        public ICompilableObject Object { get
            {
                // Simplify may return a node other than a Formula, such as a lone Number, and each
                // read of Object runs it again on the same tree.
                var result = _exproot.Simplify();
                FormulaBase f = result as FormulaBase;
                if (f!=null)
                {
                    f.Root = f;
                }
                return result;
            } }
        #endregion
        #region ConstructorsAndDestructors
        public FormulaFactory()
        {
        }
        #endregion
        #region Methods
        public ICompilableObject CreateObject(string ctype, IRuleItem item)
        {
            switch(ctype) {
                case "number":
                    return new Number();
                case "constant":
                    return new Constant();
                case "operator":
                    return new Operator();
                case "variable":
                    return new PosVariable();
                case "cell":
                    return new CellReference();
                case "function":
                    return new Function();
                case "functionname":
                    return new FunctionName();
                case "expression": {
                        var l = new Formula();
                        // Only the first expression created is kept as the root; later ones do not
                        // replace it.
                        if (_exproot == null)
                            _exproot = l;
                        return l;
                    }
                case "p-expression": {
                        var l = new Formula();
                        l.Parenthesis = true;
                        if (_exproot == null)
                            _exproot = l;
                        return l;
                    }
            }
            // Unknown type names produce null.
            return null;
        }
        public void Init()
        {
            // Clearing the root lets the next parse choose a fresh one.
            _exproot = null;
        }
        #endregion
    }
}
