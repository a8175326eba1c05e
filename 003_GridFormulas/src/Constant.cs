/*
 * Evaluates a named constant token without regard to case. _pi and _e give the math constants, and
 * _rand gives a fresh value in [0,1) on every read. _width and _height are looked up through the
 * constant provider. Any other name, or a missing provider, yields NaN, and the Value setter
 * ignores assignments.
 */
using BNFUP.Interfaces;
using System;

namespace GridFormulas
{
    [Serializable]
    public class Constant : FormulaBase
    {
        private static readonly Random _random = new Random();

        public Constant()
        { }

        public override double Value 
        { 
            get 
            {
                switch (_text.ToLower()) 
                {
                    case "_pi": return Math.PI;
                    case "_e": return Math.E;
                    case "_rand":
                        // The Random instance is static and shared by all Constant nodes, so draws
                        // are serialized under this lock.
                        lock (_random)
                        {
                            return _random.NextDouble();
                        }
                    case "_width":
                    case "_height":
                        if (_ctProvider != null)
                        {
                            return _ctProvider.GetConstantValue(_text);
                        }
                        break;
                }
                return double.NaN; 
            } 
            
            set 
            { 
            } 
        }

        public override string AsString { get { return _text; } }
    }
}
