/*
 * Models a literal string in a grammar. It matches and consumes exactly that text while parsing,
 * and it draws itself, with brackets when optional. Its ID is its name with the prefix token:, and
 * renaming checks the new ID before it takes effect.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using BNFUP.Interfaces;
using BNFUP.Attributes;

namespace BNFUP.Rules
{
    [Serializable]
    public class Token : ItemBase
    {
        private string _name = "";

        public Token() { }

        public Token(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            // A name that is a single quote is shown in doubled-quote form instead of being
            // wrapped like other names.
            if (_name == "'") return "''''";
            else return "\'" + _name + "\'";
        }

        /// <summary>
        /// This prefix must match the one checked in the Name setter, so that renames are validated
        /// against the same IDs.
        /// </summary>
        public override string ID { get { return "token:" + _name; } }

        [CategoryGlobal("CAT_SYNTAX"), DisplayNameGlobal("DIS_TOKENNAME"), DescriptionGlobal("DES_TOKENNAME")]
        public string Name
        {
            get { return _name; }
            set
            {
                // The ID is validated only on an actual change, so setting the same name again
                // raises nothing.
                if (_name != value) ValidateID("token:" + value);
                _name = value;
            }
        }

        public override string Description { get { return string.Join(Properties.Resources.SEP_DESCRIPTOR, new string[] { Properties.Resources.DES_TOKEN, Name }); } }

        public override bool Matches(Parser parser) { return parser.TryParse(_name); }

        public override void Build(Parser parser)
        {
            // _text is cleared first, so a failed Parse leaves it empty rather than holding an
            // earlier match.
            _text = "";
            parser.Parse(_name);
            _text = _name;
            base.Build(parser);
        }

        public override SizeF Measure(Graphics gr, Font fextra, Font fmain)
        {
            SizeF size = gr.MeasureString(_name, fmain);
            float opt = 0;
            // An optional token is widened by the "[ " and " ]" markers drawn around it in Draw.
            if (Optional)
                opt = gr.MeasureString("[ ", fextra).Width + gr.MeasureString(" ]", fextra).Width;

            return new SizeF(size.Width + opt, size.Height);
        }

        public override void Draw(Graphics gr, float x, float y, Font fextra, Font fmain)
        {
            Brush br = new SolidBrush(ForeColor);

            if (Optional)
            {
                gr.DrawString("[ ", fextra, Brushes.Black, x, y);
                x += gr.MeasureString("[ ", fextra).Width;
            }

            gr.DrawString(_name, fmain, br, x, y);
            x += gr.MeasureString(_name, fmain).Width;

            if (Optional)
                gr.DrawString(" ]", fextra, Brushes.Black, x, y);

            br.Dispose();
        }

        public override bool CanCopy { get { return !string.IsNullOrEmpty(_name); } }
    }
}
