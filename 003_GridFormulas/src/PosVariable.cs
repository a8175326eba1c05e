/*
 * Evaluates the position variables col and row, without regard to case, by asking the cell
 * provider for the position of the tree's root formula. Without a provider, or for any other name,
 * the value is NaN.
 */
using System;

namespace GridFormulas
{
    [Serializable]
    public class PosVariable : FormulaBase
    {
        public PosVariable()
        { }

        public override double Value
        {
            get
            {
                if (_cvProvider != null)
                {
                    switch(_text.ToLower())
                    {
                        case "col":
                            // Passes _root rather than this node, so the answer belongs to the
                            // whole formula tree.
                            return _cvProvider.GetColumn(_root);
                        case "row":                           
                            return _cvProvider.GetRow(_root);
                    }
                } 
                return double.NaN; 
            } 
            
            set 
            { 
            } 
        }

        public override string AsString { get { return _text.ToLower(); } }
    }
}
