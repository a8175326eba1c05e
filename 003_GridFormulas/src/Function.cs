/*
 * Evaluates a named grid function as one node of a formula tree. Items arrive through AddItem:
 * first the name, then either two cell references that bound a range for aggregates such as sum or
 * var, or one sub-expression for single-argument functions such as sqrt. The Root and provider
 * setters push their values down to these children. Value dispatches on the name to one of the two
 * PerformFunction overloads, which read cells through the cell value provider and round to
 * cPrecission decimal places.
 */
using BNFUP.Interfaces;
using GridFormulas.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GridFormulas
{
    [Serializable]
    public class Function : FormulaBase
    {
        /// <summary>
        /// Number of decimal places each computed result is rounded to.
        /// </summary>
        private const int cPrecission = 5;
        /// <summary>
        /// Corners of the range for aggregate functions. Both stay null for single-argument
        /// functions.
        /// </summary>
        private CellReference _from = null;
        private CellReference _to = null;
        /// <summary>
        /// Argument of a single-argument function. It stays null for aggregates.
        /// </summary>
        private FormulaBase _exp = null;

        public Function()
        { }

        public override FormulaBase Root
        {
            get => base.Root;
            // Copies the root to every child present. AddItem does not copy it, so children added
            // after this setter runs keep their old root until it is set again.
            set
            {
                base.Root = value;
                if (_from != null)
                {
                    _from.Root = value;
                }
                if (_to != null)
                {
                    _to.Root = value;
                }
                if (_exp != null)
                {
                    _exp.Root = value;
                }
            }
        }

        public override IEnumerable<Point> CellReferences
        {
            get
            {
                if (_exp != null)
                {
                    foreach (Point p in _exp.CellReferences)
                    {
                        yield return p;
                    }
                }
                else
                {
                    // For a range, cells are gathered into a list first and then yielded.
                    List<Point> refs = new List<Point>();
                    if (_from != null && _to != null)
                    {
                        int c1 = _from.Column;
                        int r1 = _from.Row;
                        int c2 = _to.Column;
                        int r2 = _to.Row;
                        // Walks the inclusive rectangle column by column. From (1,1) to (2,2) this
                        // yields (1,1), (1,2), (2,1), (2,2). If _from lies right of or below _to,
                        // this loop adds nothing.
                        for (int c = c1; c <= c2; c++)
                        {
                            for (int r = r1; r <= r2; r++)
                            {
                                refs.Add(new Point(c, r));
                            }
                        }
                        // Adds whatever else each corner reference reports, skipping the first
                        // item it yields.
                        int ix = 0;
                        foreach (Point p in _from.CellReferences)
                        {
                            if (ix > 0)
                            {
                                refs.Add(p);
                            }
                            ix++;
                        }
                        ix = 0;
                        foreach (Point p in _to.CellReferences)
                        {
                            if (ix > 0)
                            {
                                refs.Add(p);
                            }
                            ix++;
                        }
                    }
                    foreach (Point p in refs)
                    {
                        yield return p;
                    }
                }
            }
        }

        public override ICellValueprovider CVProvider
        {
            get => base.CVProvider;
            // Hands the cell value provider to the children in the same way as Root. It must be
            // set after AddItem has supplied them.
            set
            {
                base.CVProvider = value;
                if (_from != null)
                {
                    _from.CVProvider = value;
                }
                if (_to != null)
                {
                    _to.CVProvider = value;
                }
                if (_exp != null)
                {
                    _exp.CVProvider = value;
                }
            }
        }

        public override IConstantValueProvider CTProvider
        {
            get => base.CTProvider;
            set
            {
                base.CTProvider = value;
                if (_from != null)
                {
                    _from.CTProvider = value;
                }
                if (_to != null)
                {
                    _to.CTProvider = value;
                }
                if (_exp != null)
                {
                    _exp.CTProvider = value;
                }
            }
        }

        /// <summary>
        /// Assignments are ignored, so the name can only be set by adding a FunctionName item.
        /// </summary>
        public override string Text { get => _text; set { } }

        public override bool AddItem(ICompilableObject item)
        {
            // FunctionName lowercases its text, so a name such as "SUM" matches the lowercase
            // labels below.
            if (item is FunctionName)
            {
                _text = item.Text;
                return true;
            }
            // Until a known name has arrived, no case matches and every argument is rejected.
            switch (_text)
            {
                case "sum":
                case "prod":
                case "avg":
                case "min":
                case "max":
                case "var":
                case "sd":
                case "svar":
                case "ssd":
                    // The first CellReference becomes the start corner and the second the end
                    // corner. Any further item returns false.
                    if (_from == null && item is CellReference)
                    {
                        _from = (CellReference)item;
                        return true;
                    }
                    if (_to == null && item is CellReference)
                    {
                        _to = (CellReference)item;
                        return true;
                    }
                    break;
                case "sqrt":
                case "ln":
                case "log":
                case "sin":
                case "cos":
                case "tan":
                case "exp":
                case "abs":
                case "ceil":
                case "floor":
                    // Only one sub-expression is accepted. A second one is rejected.
                    if (_exp == null && item is FormulaBase)
                    {
                        _exp = (FormulaBase)item;
                        return true;
                    }
                    break;
            }
            return false;
        }

        public override double Value
        {
            get
            {
                switch (_text)
                {
                    case "sum":
                    case "prod":
                    case "avg":
                    case "min":
                    case "max":
                    case "var":
                    case "sd":
                    case "svar":
                    case "ssd":
                        // Yields NaN unless the cell provider and both corners are present.
                        if (_cvProvider != null && _from != null && _to != null)
                        {
                            return PerformFunction(_from.Column, _from.Row, _to.Column, _to.Row);
                        }
                        break;
                    case "sqrt":
                    case "ln":
                    case "log":
                    case "sin":
                    case "cos":
                    case "tan":
                    case "exp":
                    case "abs":
                    case "ceil":
                    case "floor":
                        // The cell provider is required here too, although the unary overload
                        // reads only the sub-expression.
                        if (_cvProvider != null && _exp != null)
                        {
                            return PerformFunction();
                        }
                        break;
                }
                return double.NaN;
            }
            set { }
        }

        public override string AsString
        {
            get
            {
                // Shows "name(" + from + ",..." while the end corner is missing, and an empty
                // string when no argument has been added.
                if (_from == null)
                {
                    if (_exp == null)
                    {
                        return "";
                    }
                    return _text + "(" + _exp.AsString + ")";
                }
                if (_to == null)
                {
                    return _text + "(" + _from.AsString + ",...";
                }
                return _text + "(" + _from.AsString + "," + _to.AsString + ")";
            }
        }

        public override string ToString()
        {
            // Debug text prefixed with the runtime type name. It uses the children's ToString
            // rather than AsString.
            if (_from == null)
            {
                if (_exp == null)
                {
                    return this.GetType().ToString();
                }
                return this.GetType().ToString() + _text + "(" + _exp.ToString() + ")";
            }
            if (_to == null)
            {
                return this.GetType().ToString() + _text + "(" + _from.ToString() + ",...";
            }
            return this.GetType().ToString() + _text + "(" + _from.ToString() + ", " + _to.ToString() + ")";
        }

        /// <summary>
        /// Aggregates every cell of the inclusive rectangle in a single pass. It keeps a running
        /// sum, product, min or max in result, a sum of squares for the variance family, and a
        /// count of the values used.
        /// </summary>
        private double PerformFunction(int c1, int r1, int c2, int r2)
        {
            double result = double.NaN;
            double squares = double.NaN;
            // Count is only advanced for avg and the variance family, because sum, prod, min and
            // max do not need it.
            double count = 0;
            for (int c = c1; c <= c2; c++)
            {
                for (int r = r1; r <= r2; r++)
                {
                    double v = _cvProvider.GetCellValue(_root, c, r);
                    // Cells reporting NaN are skipped, so they neither add to the count nor affect
                    // min or max.
                    if (double.IsNaN(v))
                    {
                        continue;
                    }
                    // The first non-NaN value seeds result, count and squares. Later values take
                    // the else branch.
                    if (double.IsNaN(result))
                    {
                        if (_text == "var" || _text == "sd" || _text == "svar" || _text == "ssd")
                        {
                            squares = v * v;
                        }
                        result = v;
                        count++;
                    }
                    else
                    {
                        switch (_text)
                        {
                            case "sum":
                                result += v;
                                break;
                            case "max":
                                result = Math.Max(v, result);
                                break;
                            case "min":
                                result = Math.Min(v, result);
                                break;
                            case "prod":
                                result *= v;
                                break;
                            case "avg":
                                result += v;
                                count++;
                                break;
                            case "var":
                            case "sd":
                            case "svar":
                            case "ssd":
                                squares += v * v;
                                result += v;
                                count++;
                                break;
                        }
                    }
                }
            }
            // If no cell held a number, or the rectangle was empty, NaN is returned unchanged.
            if (!double.IsNaN(result))
            {
                switch (_text)
                {
                    case "avg":
                        result = Math.Round(result / count, cPrecission);
                        break;
                    case "var":
                        // Population variance as the mean of squares minus the squared mean. For
                        // 1, 2, 3: squares 14, sum 6, count 3, giving 14/3 - 4 = 0.66667. sd takes
                        // its square root, 0.8165.
                        result = Math.Round(squares / count - Math.Pow(result / count, 2), cPrecission);
                        break;
                    case "sd":
                        result = Math.Round(Math.Sqrt(squares / count - Math.Pow(result / count, 2)), cPrecission);
                        break;
                    case "svar":
                        // Sample variance scales the population value by count/(count-1). For 1,
                        // 2, 3 this is 0.66667 × 3/2 = 1.
                        result = squares / count - Math.Pow(result / count, 2);
                        result *= count / (count - 1);
                        result = Math.Round(result, cPrecission);
                        break;
                    case "ssd":
                        // The variance is rounded before the count/(count-1) scaling and the
                        // square root are applied.
                        result = Math.Round(squares / count - Math.Pow(result / count, 2), cPrecission);
                        result *= count / (count - 1);
                        result = Math.Round(Math.Sqrt(result), cPrecission);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the sub-expression's Value anew on each call and applies the matching Math
        /// function, rounded to cPrecission places. A NaN argument gives NaN.
        /// </summary>
        private double PerformFunction()
        {
            switch (_text)
            {
                case "ln": return Math.Round(Math.Log(_exp.Value), cPrecission);
                case "log": return Math.Round(Math.Log10(_exp.Value), cPrecission);
                case "exp": return Math.Round(Math.Exp(_exp.Value), cPrecission);
                case "sqrt": return Math.Round(Math.Sqrt(_exp.Value), cPrecission);
                case "sin": return Math.Round(Math.Sin(_exp.Value), cPrecission);
                case "cos": return Math.Round(Math.Cos(_exp.Value), cPrecission);
                case "tan": return Math.Round(Math.Tan(_exp.Value), cPrecission);
                case "abs": return Math.Round(Math.Abs(_exp.Value), cPrecission);
                case "ceil": return Math.Round(Math.Ceiling(_exp.Value), cPrecission);
                case "floor": return Math.Round(Math.Floor(_exp.Value), cPrecission);
            }
            return double.NaN;
        }
    }
}
