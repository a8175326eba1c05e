/*
 * Holds a function name token as a leaf that takes no children. Its text is lowercased on
 * assignment so it matches Function's case labels. Test is unsupported.
 */
using BNFUP.Interfaces;
using System;
using System.Windows.Forms;

namespace GridFormulas
{
    public class FunctionName : ICompilableObject
    {
        private string _text = "";
        public FunctionName()
        {
        }
        /// <summary>
        /// Lowercasing happens here, on every assignment.
        /// </summary>
        public string Text { get => _text; set => _text = value.ToLower(); }

        public bool AddItem(ICompilableObject item)
        {
            return false;
        }

        public ICompilableObject Simplify() { return this; }

        public void Test(Form main)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(_text))
            {
                return this.GetType().ToString();
            }
            return this.GetType().ToString() + ": " + _text;
        }
    }
}
