using System;
using System.Text.RegularExpressions;
using System.Drawing;
using BNFUP.Attributes;

namespace BNFUP.Rules
{
	/// <summary>
	/// This is a class for defining an unbound list of characters in the input stream
	/// </summary>
	[Serializable()]
	public class CharacterSet : ItemBase
	{
		private string			_chSet = "";

		/// <summary>
		/// Default constructor
		/// </summary>
		public CharacterSet()
		{
		}

		/// <summary>
		/// Constructor that requires a character set right away
		/// </summary>
		/// <param name="chset">The characterset that the object will receive directly</param>
		public CharacterSet(string chset)
		{
			ChSet = chset;
		}

		/// <summary>
		/// Return the symbolic ID of the item based on a set name (chset:) and the characters of the set
		/// </summary>
		/// <remarks>We prepend a fixed string to the list to avoid conflicts with rule names</remarks>
		public override string ID
		{
			get
			{
				// The "chset:" prefix keeps set IDs from colliding with rule names.
				return "chset:" + _chSet;
			}
		}

		/// <summary>
		/// Get or sets the characters that are to form the set of characters that will be valid in the input stream for this object
		/// </summary>
		[CategoryGlobal("CAT_SYNTAX"), DisplayNameGlobal("DIS_CHSET"), DescriptionGlobal("DES_CHSET")]
		public string ChSet
		{
			get
			{
				return this._chSet;
			}

			set
			{
				// Listeners are notified only on an actual change, and they receive the prefixed
				// ID.
				if (this._chSet != value)
					ValidateID("chset:" + value);
				// Building the regex throws for a value that cannot form a character class. This
				// happens before the assignment, so the field keeps its old value on failure.
				Regex r = new Regex("[" + Escape(value) + "]"); // This is used to catch any invalid values. Although silly, we don't want an invalid value to end up in the table
				this._chSet = value;
			}
		}

		/// <summary>
		/// Escapes the characters for a regex character class, where '-' and ']' also need it
		/// </summary>
		private static string Escape(string chars)
		{
			return Regex.Escape(chars).Replace("-", "\\-").Replace("]", "\\]");
		}

		/// <summary>
		/// Returns a description of the item. It is displayed in the status bar when the cursor hovers over an item.
		/// </summary>
		public override string Description
		{
			get
			{
				return string.Format("{0}: {1}", Properties.Resources.DES_CHARSET, _chSet);
			}
		}

		/// <summary>
		/// Determines if the item matches the position in the input stream of the parser
		/// </summary>
		/// <param name="parser">The parser that is performing the compilation of the input stream</param>
		/// <returns>A bool indicating whether the position in the input stream matches the content of this item or not.</returns>
		/// <remarks>
		/// The parser object keeps track of the current position of the input stream. This also includes any erroneous characters, which must be checked
		/// by the Parse method.
		/// </remarks>
		public override bool Matches(Parser parser)
		{
			// The ^ anchors the match at the current position. Whitespace is not skipped, so a
			// space only matches if it belongs to the set.
			return parser.TryRegex("^[" + Escape(_chSet) + "]");
		}

		/// <summary>
		/// This method performs all the compilation based on the item's content which has not been handled yet
		/// </summary>
		/// <param name="parser">The parser object that performs the compilation</param>
		/// <remarks>
		/// This method must at least call the Parse method of the parser to make sure the input stream moves forward in
		/// its reading process.<br/>
		/// Items must also store the substring of the input stream for later usage.
		/// </remarks>
		public override void  Build(Parser parser)
		{
			// At least one character is required: GetNext throws if the first one is not in the
			// set. The loop then stops at EOF or at the first non-member. For example, set "ab" on
			// input "abba c" yields "abba".
			_text = "";
			bool f;
			do
			{
				_text += parser.GetNext("^[" + Escape(_chSet) + "]");
				f = !parser.EOF && Matches(parser);
			} while (f);
			// The base build runs after the text is collected, so the created object can see
			// _text.
			base.Build(parser);
		}
		/// <summary>
		/// Measures the size that the item takes up on the graphics device using the given fonts
		/// </summary>
		/// <param name="gr">The Graphics object that can be used for drawing the objects onto the screen</param>
		/// <param name="fextra">The Font that can be used for displaying the structural and syntactical part of the object on the target device</param>
		/// <param name="fmain">The Font that can be used for displaying the object part of the object on the target device</param>
		/// <returns>A surface object defining the width and height that the item will occupy on the screen</returns>
		public override SizeF Measure(Graphics gr, Font fextra, Font fmain)
		{
			SizeF sopen = gr.MeasureString("{ ", fextra);
			SizeF smid = gr.MeasureString(ChSet, fmain);
			SizeF sclose = gr.MeasureString(" }", fextra);
			float opt = 0.0f;
			// Optional items are wrapped in "[ ... ]", and both bracket widths are added to the
			// size.
			if(Optional)
				opt = gr.MeasureString("[ ", fextra).Width + gr.MeasureString(" ]", fextra).Width;
			// Height comes from the structural font only.
			return new SizeF(sopen.Width + smid.Width + sclose.Width + opt, sopen.Height);
		}

		/// <summary>
		/// Draws the object onto the target device at the given position using the fonts given in the call
		/// </summary>
		/// <param name="gr">The Graphics object that can be used for drawing the objects onto the screen</param>
		/// <param name="x">The x position on the graphics object where the drawing must take place</param>
		/// <param name="y">The y position on the graphics object where the drawing must take place</param>
		/// <param name="fextra">The Font that can be used for displaying the structural and syntactical part of the object on the target device</param>
		/// <param name="fmain">The Font that can be used for displaying the object part of the object on the target device</param>
		public override void  Draw(Graphics gr, float x, float y, Font fextra, Font fmain)
		{
			// We use a colored brush to store the color that the user has selected
			SizeF sopen = gr.MeasureString("{ ", fextra);
			SizeF smid = gr.MeasureString(ChSet, fmain);
			// The brush uses the user colour and is disposed at the end of Draw. The punctuation
			// is always drawn in black.
			Brush br = new SolidBrush(ForeColor);
			if(Optional)
			{
				gr.DrawString("[ ", fextra, Brushes.Black, x, y);
				x += gr.MeasureString("[ ", fextra).Width;
			}
			gr.DrawString("{ ", fextra, Brushes.Black, x, y);
			x += sopen.Width;
			gr.DrawString(ChSet, fmain, br, x, y);
			x += smid.Width;
			gr.DrawString(" }", fextra, Brushes.Black, x, y);
			if(Optional)
			{
				x += gr.MeasureString(" }", fextra).Width;
				gr.DrawString(" ]", fextra, Brushes.Black, x, y);
			}
			br.Dispose();
		}

		/// <summary>
		/// This flag will indicate whether the item can be carried on to the clipboard for a later insert
		/// </summary>
		public override bool CanCopy
		{
			get
			{
				return string.IsNullOrEmpty(_chSet) == false;
			}

		}
	}
}
