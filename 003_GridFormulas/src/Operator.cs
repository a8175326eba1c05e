/*
 * Holds an arithmetic operator token and applies it to numbers. Precedence ranks operators, with a
 * smaller number binding tighter, and -1 marks an unknown symbol. Operate has a unary form, where
 * only "-" changes the value, and a binary form for - + * / ^. Like FunctionName, it is a leaf
 * that accepts no children.
 */
using BNFUP.Interfaces;
using System;
using System.Windows.Forms;

namespace GridFormulas
{
    [Serializable]
    public class Operator : ICompilableObject
    {
        private string _operator = "";
        public Operator()
        {
        }

        /// <summary>
        /// ^ ranks 1, * and / rank 2, and + and - rank 3. Any other text ranks -1.
        /// </summary>
        public int Precedence
        {
            get
            {
                switch (_operator)
                {
                    case "-": case "+": return 3;
                    case "*": case "/": return 2;
                    case "^": return 1;
                }
                return -1;
            }
        }

        public string Text { get => _operator; set { _operator = value;} }
        
        public bool AddItem(ICompilableObject item)
        {
            return false;
        }

        public ICompilableObject Simplify() { return this; }

        public void Test(Form main)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The unary form negates for "-" and returns every other operand unchanged, so a leading
        /// "+" is a no-op.
        /// </summary>
        public double Operate(double v)
        {
            switch (_operator)
            {
                case "-": return -v;
            }
            return v;
        }

        /// <summary>
        /// For an unknown symbol the binary form returns NaN. Division by zero follows double
        /// rules, so 1/0 gives infinity.
        /// </summary>
        public double Operate(double v1, double v2)
        {
            switch(_operator)
            {
                case "-": return v1 - v2;
                case "+": return v1 + v2;
                case "*": return v1 * v2;
                case "/": return v1 / v2;
                case "^": return Math.Pow(v1, v2);
            }
            return double.NaN;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(_operator))
            {
                return this.GetType().ToString();
            }
            return this.GetType().ToString() + ": " + _operator;
        }
    }
}
