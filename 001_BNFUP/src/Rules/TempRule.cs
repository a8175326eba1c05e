using System;
using System.Drawing;

using BNFUP.Interfaces;
using BNFUP.Exceptions;

namespace BNFUP.Rules
{
    public class TempRule : RuleBase
    {
        public TempRule(string name) : base(name) { }

        public override string Description { get { return string.Join(":", new string[] { Properties.Resources.DES_TMPRULE, Name }); } }

        public override bool Matches(Parser parser)
        {
            throw new NotImplementedException();
        }

        public override void Build(Parser parser)
        {
            throw new NotImplementedException();
        }

        public override SizeF MeasureRule(Graphics gr, Font fextra, Font fmain)
        {
            throw new NotImplementedException();
        }

        public override void DrawRule(Graphics gr, float x, float y, Font fextra, Font fmain)
        {
            throw new NotImplementedException();
        }

        public override bool CanCopy { get { throw new NotImplementedException(); } }

        public override void AddChild(IRuleItem item)
        {
            throw new NotImplementedException();
        }

        public override void RemoveChild(int item)
        {
            throw new NotImplementedException();
        }

        public override void ReplaceChild(int item1, IRuleItem item2)
        {
            throw new NotImplementedException();
        }

        public override void InsertAfter(int item1, IRuleItem item2)
        {
            throw new NotImplementedException();
        }

        public override bool ValidateType(Type t, bool generic)
        {
            throw new NotImplementedException();
        }
    }
}
