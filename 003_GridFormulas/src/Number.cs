/*
 * Holds a numeric literal. Setting Text parses it once into _value, which Value returns.
 */
using System;

namespace GridFormulas
{
    [Serializable]
    public class Number : FormulaBase
    {
        private double _value = double.NaN;
        public Number()
        { }

        public override string Text 
        { 
            get => base.Text;
            set
            {
                string decimalSeperator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                // Turns both commas and dots into the current culture's decimal separator. Under a
                // comma culture, "3.5" becomes "3,5" and parses to 3.5. Text that does not parse
                // makes double.Parse throw.
                _value = double.Parse(value.Replace(",", decimalSeperator).Replace(".", decimalSeperator));
                base.Text = value;
            } 
        }

        public override double Value { get => _value; set { } }

        /// <summary>
        /// Shows the parsed number in current-culture format rather than the original text.
        /// </summary>
        public override string AsString { get { return _value.ToString(); } }
    }
}
