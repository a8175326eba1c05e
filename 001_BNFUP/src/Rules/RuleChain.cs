using System;
using System.Drawing;
using BNFUP.Interfaces;
using BNFUP.Exceptions;
using BNFUP.Properties;


namespace BNFUP.Rules
{
    /// <summary>
    /// Rule type for a sequence or chain of items
    /// </summary>
    [Serializable]
    public class RuleChain : RuleBase
    {
        public RuleChain()
            : base()
        {

        }

        public RuleChain(string name)
            : base(name)
        {

        }

        /// <summary>
        /// Text representation of the rule
        /// </summary>
        public override string Description
        {
            get
            {
                return String.Join(Resources.SEP_DESCRIPTOR,
                    Resources.DES_RULE, Name);
            }
        }


        /// <summary>
        /// Returns a boolean value to check if this item
        /// has been matched (adding pending result)
        /// </summary>
        /// <param name="parser">Reference to main parser</param>
        /// <returns>True when matches</returns>
        public override bool Matches(Parser parser)
        {
            // Only the leading items decide: optional items are tried in turn and the first match
            // wins, the first required item decides alone, and an empty chain or one whose
            // optional items all fail gives false.
            foreach (IRuleItem t in this)
            {
                if (t.Optional)
                {
                    if (t.Matches(parser)) return true;
                }
                else
                {
                    return t.Matches(parser);
                }
            }
            return false;
        }

        /// <summary>
        /// Builds its compilable object using the source factory
        /// </summary>
        /// <param name="parser">Reference to the source text parser</param>
        /// <returns>Reference to the new compilable object</returns>
        public override void Build(Parser parser)
        {
            // An empty chain throws RuleUndefinedException.
            if (Count > 0)
            {
                // Kept so that a failed build leaves Object as it was before this call.
                ICompilableObject tmp = _object;

                base.Build(parser);
                // The save point is opened after base.Build, so a failure creating the object
                // leaves no save point to close.
                parser.SavePosition();

                // Call the build process for the rule contents only
                foreach (IRuleItem t in this)
                {
                    try { t.Build(parser); }
                    catch
                    {
                        // On failure the save point is closed first, listeners hear of the discard
                        // while _object still holds the failed object, then the old object is
                        // restored and the same exception rethrown.
                        parser.DiscardSavePoint();
                        DiscardObject();
                        _object = tmp;
                        throw;
                    }
                }

                // The text captured here is stored before listeners are told the object is
                // complete.
                _text = parser.DiscardSavePoint();
                CompleteObject();
            }
            else throw new RuleUndefinedException(Name);
        }

        #region IRuleDrawing : Custom drawing for rules

        public override SizeF MeasureRule(Graphics gr, Font fextra, Font fmain)
        {
            SizeF bs = base.MeasureRule(gr, fextra, fmain);
            SizeF ex = gr.MeasureString(" ", fextra);
            float w = bs.Width;
            float h = ex.Height;
            int c = 0;

            foreach (IRuleItem ir in this)
            {
                IItemDrawing id = ir as IItemDrawing;
                if (id != null)
                {
                    w += id.Measure(gr, fextra, fmain).Width;
                    c++;
                }
            }
            // One space between each pair of drawable items: three items of 30, 20 and 10 with a
            // space of 4 add 60 + 8. With none, c - 1 is -1 and the result is one space narrower
            // than the header.
            return new SizeF(w + (c - 1) * ex.Width, h);
        }

        public override void DrawRule(Graphics gr, float x, float y, Font fextra, Font fmain)
        {
            SizeF ex = gr.MeasureString(" ", fextra);
            base.DrawRule(gr, x, y, fextra, fmain);

            // The header width already includes the space after "::=".
            x += base.MeasureRule(gr, fextra, fmain).Width;

            for (int ip = 0; ip < this.Count; ip++)
            {
                IItemDrawing id = this[ip] as IItemDrawing;
                if (id != null)
                {
                    id.Draw(gr, x, y, fextra, fmain);
                    x += id.Measure(gr, fextra, fmain).Width;

                    // No gap after the last child.
                    if (ip < this.Count - 1)
                    {
                        x += ex.Width;
                    }
                }
            }
        }

        #endregion
        #region IRuleItem : Access to childs

        /// <summary>
        /// Checks is this item can be copied to the clipboard
        /// </summary>
        public override bool CanCopy
        {
            get
            {
                // Unnamed rules and rules still bearing the default name cannot be copied.
                return !String.IsNullOrEmpty(Name) && (Name != Resources.NAME_DEFAULT);
            }
        }

        /// <summary>
        /// Adds a child item to the rule
        /// </summary>
        /// <param name="item">Item to be added</param>
        public override void AddChild(IRuleItem item)
        {
            this.Add(item);
        }

        /// <summary>
        /// Removes a child item from this rule
        /// </summary>
        /// <param name="item"></param>
        public override void RemoveChild(int item)
        {
            this.RemoveAt(item);
        }

        /// <summary>
        /// Replaces a child item from this rule
        /// </summary>
        /// <param name="item1">Index of item to be replaced</param>
        /// <param name="item2">Index of the item to be kept</param>
        public override void ReplaceChild(int item1, IRuleItem item2)
        {
            this[item1] = item2;
        }

        /// <summary>
        /// Inserts an item after other
        /// </summary>
        /// <param name="item1">Index of the item used as reference</param>
        /// <param name="item2">Index of the item to insert</param>
        public override void InsertAfter(int item1, IRuleItem item2)
        {
            this.Insert(item1, item2);
        }

        /// <summary>
        /// Returns a boolean value that indicates if the givel type
        /// can be assigned to a rule item
        /// </summary>
        /// <param name="t">Type to be validated</param>
        /// <returns>True if it can be asigned to rule item</returns>
        public override bool ValidateType(Type t, bool generic)
        {
            // When generic is true, rule subclasses are rejected; otherwise any type is accepted.
            return (!generic || !t.IsSubclassOf(typeof(RuleBase)));
        }
        #endregion
    }
}
