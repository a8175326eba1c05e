using System;
using System.Drawing;

using BNFUP.Interfaces;
using BNFUP.Exceptions;

namespace BNFUP.Rules
{
    /// <summary>
    /// Stands for a rule that is referenced but not defined yet. It has no definition, so it
    /// matches nothing, takes no children and fails to build with RuleUndefinedException.
    /// </summary>
    [Serializable]
    public class TempRule : RuleBase
    {
        public TempRule(string name) : base(name) { }

        public override string Description { get { return string.Join(":", new string[] { Properties.Resources.DES_TMPRULE, Name }); } }

        /// <summary>
        /// Never matches, so no input is ever taken as this rule.
        /// </summary>
        public override bool Matches(Parser parser)
        {
            return false;
        }

        public override void Build(Parser parser)
        {
            // Building through a placeholder stops the whole build and names the rule.
            throw new RuleUndefinedException(Name);
        }

        public override SizeF MeasureRule(Graphics gr, Font fextra, Font fmain)
        {
            throw new NotImplementedException();
        }

        public override void DrawRule(Graphics gr, float x, float y, Font fextra, Font fmain)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A placeholder can be copied only while it has a name.
        /// </summary>
        public override bool CanCopy { get { return !string.IsNullOrEmpty(Name); } }

        /// <summary>
        /// Child edits are ignored, so a placeholder never gets a body.
        /// </summary>
        public override void AddChild(IRuleItem item)
        {
        }

        public override void RemoveChild(int item)
        {
        }

        public override void ReplaceChild(int item1, IRuleItem item2)
        {
        }

        public override void InsertAfter(int item1, IRuleItem item2)
        {
        }

        public override bool ValidateType(Type t, bool generic)
        {
            return false;
        }
    }
}
