using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using BNFUP.Interfaces;
using BNFUP.Exceptions;
using BNFUP.Properties;

namespace BNFUP.Rules
{
	/// <summary>
	/// This class is an implementation for a list of alternative rules. This means that only one of them must match
	/// but no other. Use it where one of those items could be right but you don't know which one
	/// </summary>
	[Serializable()]
	public class AlternativeRules : RuleBase
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public AlternativeRules()
		{
		}

		/// <summary>
		/// Constructor that allows one to set the object name directly
		/// </summary>
		/// <param name="name">The associated rule name</param>
		public AlternativeRules(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Returns a description of the item. It is displayed in the status bar when the cursor hovers over an item.
		/// </summary>
		public override string Description
		{
			get
			{
				return string.Join(Resources.SEP_DESCRIPTOR, Resources.DES_ALTRULE, Name);
			}
		}

		/// <summary>
		/// This object can contain augmented items so this flag should be set to true
		/// </summary>
		public override bool Multiple
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Determines if the rule matches the current position in the input stream of the parser
		/// </summary>
		/// <param name="parser">The parser that is currently performing the compilation of the input stream</param>
		/// <returns>A bool indicating whether the position in the input stream matches the content of this case or not.</returns>
		/// <remarks>
		/// The parser object keeps track of the current position of the input stream. This also includes any erroneous characters, which must be checked
		/// by the Parse method.
		/// </remarks>
		public override bool Matches(Parser parser)
		{
			// Only checks whether some alternative matches. It neither consumes input nor saves a
			// position.
			foreach(IRuleItem item in this)
				if(item.Matches(parser))
					return true;
			return false;
		}

		/// <summary>
		/// This method performs all the compilation of the content of all the items in the object part of this rule
		/// </summary>
		/// <param name="parser">The parser object that performs the compilation</param>
		/// <remarks>
		/// This method must at least call the Parse method of the parser to make sure the input stream moves forward in
		/// its reading process.<br/>
		/// Items must also store the substring of the input stream for later usage.
		/// </remarks>
		/// <exception cref="NoMatchingRuleException">An exception is returned when no matching rule is detected</exception>
		/// <exception cref="RuleUndefinedException">An exception is returned when this rule is not yet defined</exception>
		public override void Build(Parser parser)
		{
			if(Count > 0)
			{
				// Keep the current object so it can be put back when no alternative matches.
				var obj = _object;
				// This rule's own object is created before any alternative is built.
				base.Build(parser);
				foreach (var item in this)
				{
					// Each alternative gets its own savepoint. On success the savepoint is
					// discarded and the consumed text becomes _text. On failure it is restored, so
					// the next alternative starts from the same position.
					parser.SavePosition();
					string text = null;
					try
					{
						// Items are tried in list order and the first one that matches and builds
						// wins. Any exception from an alternative counts as a non-match.
						if (item.Matches(parser))
						{
							item.Build(parser);
							text = parser.DiscardSavePoint();
						}
					}
					catch
					{
						// meaning that it does not match
					}
					// The savepoint is gone once the alternative is built, so completing the
					// object runs outside the try: a rejection reaches the caller as it is.
					if (text != null)
					{
						_text = text;
						CompleteObject();
						return;
					}
					parser.RestorePosition();
				}
				// No alternative matched: drop the object made by base.Build and restore the
				// previous one before reporting.
				DiscardObject();
				_object = obj;
				throw new NoMatchingRuleException(Name);
			}
			// A rule with no alternatives is treated as undefined.
			throw new RuleUndefinedException(Name);
		}

		/// <summary>
		/// This method calculates the height and width that the rule will occupy on the screen
		/// </summary>
		/// <param name="gr">The Graphics object it can draw on</param>
		/// <param name="fextra">The Font that can be used for displaying the structural and syntactical part of the object on the target device</param>
		/// <param name="fmain">The Font that can be used for displaying the object part of the object on the target device</param>
		/// <returns>A surface object defining the width and height that the rule will occupy on the screen</returns>
		public override SizeF MeasureRule(Graphics gr, Font fextra, Font fmain)
		{
			// Width is the header width plus the widest alternative, as DrawRule draws it (the sum
			// of its drawable items' widths), plus the width of "| ". Height is one text line per
			// drawable item. For example, a header of 40, a widest alternative of 120 and a bar of
			// 10 give 170 wide; three items give three lines.
			SizeF sz = base.MeasureRule(gr, fextra, fmain);
			SizeF ch = gr.MeasureString(" ", fextra);
			float max = 0.0f;
			float des = gr.MeasureString("| ", fextra).Width;
			int count = 0;
			foreach(IRuleItem item in this)
				if(item is IItemDrawing)
				{
					float width = 0.0f;
					if(item is RuleBase)
						foreach(IRuleItem part in (item as RuleBase))
							if(part is IItemDrawing)
								width += (part as IItemDrawing).Measure(gr, fextra, fmain).Width;
					if(width > max)
						max = width;
					count++;
				}
			return new SizeF(sz.Width + max + des, count * ch.Height);
		}

		/// <summary>
		/// Draws the itemobject onto the target device at the given position using the fonts given in the call
		/// </summary>
		/// <param name="gr">The Graphics object that can be used for drawing the objects onto the screen</param>
		/// <param name="x">The x position on the graphics object where the drawing must take place</param>
		/// <param name="y">The y position on the graphics object where the drawing must take place</param>
		/// <param name="fextra">The Font that can be used for displaying the structural and syntactical part of the object on the target device</param>
		/// <param name="fmain">The Font that can be used for displaying the object part of the object on the target device</param>
		public override void DrawRule(Graphics gr, float x, float y, Font fextra, Font fmain)
		{
			SizeF ch = gr.MeasureString(" ", fextra);
			base.DrawRule(gr, x, y, fextra, fmain);
			// Alternatives start right after the rule header. tx keeps that column so every line
			// restarts there.
			x += base.MeasureRule(gr, fextra, fmain).Width;
			float tx = x;
			float offset = 0.0f;
			for (int i = 0; i < Count; i++)
			{
				// As each element can be a group of items, we have to use the RuleBase class to check for this
				RuleBase item = this[i] as RuleBase;
				if(item != null)
				{
					// For the second and subsequent ones we have to draw the vertical bar and its size
					if (i > 0)
					{
						gr.DrawString("| ", fextra, Brushes.Black, tx, y);
						offset = gr.MeasureString("| ", fextra).Width;
					}
					// Now we can draw the group
					for (int j = 0; j < item.Count; j++)
					{
						IItemDrawing ii = item[j] as IItemDrawing;
						if(ii != null)
						{
							ii.Draw(gr, x + offset, y, fextra, fmain);
							// Items that are not IItemDrawing are neither drawn nor advance x.
							x += ii.Measure(gr, fextra, fmain).Width;
						}
					}
					// Reset the x to go to a new line
					x = tx;
					// Next move the y position towards the next line unless it's  the last item to prevent an empty line from popping up
					if (i < Count - 1)
						y += item.Measure(gr, fextra, fmain).Height;
				}
			}
		}

		/// <summary>
		/// This flag will indicate whether the item can be carried on to the clipboard for a later insert
		/// </summary>
		public override bool CanCopy
		{
			get
			{
				// Copying needs a real name that differs from the default name, and at least one
				// alternative.
				return string.IsNullOrEmpty(Name) == false &&
					Name != Resources.NAME_DEFAULT &&
					this.Count != 0;
			}
		}
		/// <summary>
		/// This method is able to add an item to the list of childs
		/// </summary>
		/// <param name="item">The item that is to be added</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public override void AddChild(IRuleItem item)
		{
			// Only RuleChain children are accepted. Any other type is silently ignored, as in
			// ReplaceChild and InsertAfter.
			if (item is RuleChain)
				Add(item);
		}

		/// <summary>
		/// Removes an item at the given position from the list of childs
		/// </summary>
		/// <param name="item">The position that is to be removed</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public override void RemoveChild(int item)
		{
			RemoveAt(item);
		}

		/// <summary>
		/// Replaces an item at the given position with the second given item
		/// </summary>
		/// <param name="item1">The position that is to be replaced</param>
		/// <param name="item2">The new item that will replace the old item</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public override void ReplaceChild(int item1, IRuleItem item2)
		{
			if (item2 is RuleChain)
				this[item1] = item2;
		}

		/// <summary>
		/// Inserts the second item at the given position
		/// </summary>
		/// <param name="item1">The position at which the insert is to take place</param>
		/// <param name="item2">The item that will be inserted</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public override void InsertAfter(int item1, IRuleItem item2)
		{
			// The item goes in at index item1 itself, shifting the item already there and all
			// later ones down by one.
			if (item2 is RuleChain)
				this.Insert(item1, item2);
		}

		/// <summary>
		/// This method checks if the given item fits into this groups of items
		/// </summary>
		/// <param name="t">The type of the item that is to be tested</param>
		/// <param name="generic">Whether the object is generic or not. The first entry in a list can be generic (and cannot contain any variables) but it needs to be of a certain type. The other can be anything</param>
		/// <returns>TRUE when it can be added and otherwise FALSE</returns>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public override bool ValidateType(Type t, bool generic)
		{
			// Only a RuleChain is accepted, and only when generic is true.
			return generic && t == typeof(RuleChain);
		}
	}
}
