using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using BNFUP.Interfaces;
using BNFUP.Properties;
using BNFUP.Attributes;
using BNFUP.Exceptions;

namespace BNFUP.Rules
{
	/// <summary>
	/// Basis class voor alle items in een RuleList klasse.
	/// </summary>
	/// <remarks>
	/// Afgeleide klasses dienen de abstracte methoden te implementeren om hun gedrag te duiden
	/// als een RuleItem class
	/// </remarks>
	[Serializable()]
	abstract public class ItemBase : IRuleItem, ICompilableObjectGenerator, IItemDrawing, IEditableItem
	{
		/// <summary>
		/// The colour is kept as an ARGB int so that it serializes as a plain value.
		/// </summary>
		protected int		_color = Color.Black.ToArgb();
		protected string	_text = "";
		protected bool		_completed = false;
		/// <summary>
		/// The object and factory are not serialized. After deserialization Factory must be set
		/// again, or Build throws ObjectFactoryNotDefinedException.
		/// </summary>
		[NonSerialized]
		protected ICompilableObject			_object = null;
		[NonSerialized]
		protected ICompilableObjectFactory	_factory = null;

		/// <summary>
		/// Placeholder for an event that can be triggered when the Id of an object changes
		/// </summary>
		public event IdChangedEventHandler	OnIdChanged = null;
		/// <summary>
		/// Placeholder for an event that can be triggered when the underlying object is created
		/// </summary>
		[Browsable(false)]
		public event ObjectCreatedHandler	OnCreateObject = null;
		/// <summary>
		/// Placeholder for an event that can be triggered when the underlying object is discarded
		/// </summary>
		[Browsable(false)]
		public event ObjectCreatedHandler OnDiscardObject = null;
		/// <summary>
		/// Placeholder for an event that can be triggered when the underlying object is completed and can be reinserted into the tree
		/// </summary>
		[Browsable(false)]
		public event ObjectCreatedHandler OnCompleteObject = null;

		/// <summary>
		/// Default construction for the ItemBase
		/// </summary>
		public ItemBase()
		{
		}

		/// <summary>
		/// Protected method for ValidateIdvariable for allowing it to call the event handler
		/// </summary>
		/// <param name="id">The new id that is going to be assigned to this item and whether it is valid or not</param>
		protected void ValidateID(string id)
		{
			OnIdChanged?.Invoke(id);
		}
		/// <summary>
		/// Gets a value whether the current item has been completed or not (e.g. the close paranthese has been found
		/// and the close tag has been added to the chain, the string has been closed etc)
		/// </summary>
		[Browsable(false)]
		public bool Completed
		{
			get { return _completed; }
			set
			{
				_completed = value;
				// Setting Completed to false drops all subscribers of the four events.
				if (!_completed)
				{
					OnIdChanged = null;
					OnCompleteObject = null;
					OnCreateObject = null;
					OnDiscardObject = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value whether the item is optional (True) or mandatory (False)
		/// </summary>
		[CategoryGlobal("CAT_SYNTAX"), DisplayNameGlobal("DIS_OPTIONAL"), DescriptionGlobal("DES_OPTIONAL")]
		public bool Optional
		{
			get; set;
		}

		/// <summary>
		/// Returns a unique ID for all items within a rule. This unique ID is used to link the rule back to the original rule table.<br/>
		/// For instance, two rule items can both link to the rule "item", the ID will be the same for both items. Two different rule items with the same label<br/>
		/// like "and" in a token and character set situation, even the label is the same, the ID will be different. This is needed to make it work with strings!
		/// </summary>
		/// <remarks>For some items this is not implemented but they must implement the member as they cannot be branded as relations</remarks>
		[Browsable(false)]
		abstract public string ID { get; }

		/// <summary>
		/// Returns a description of the item. It is displayed in the status bar when the cursor hovers over an item.
		/// </summary>
		[Browsable(false)]
		abstract public string Description { get; }

		/// <summary>
		/// Returns an iterator object for all RuleItems in this item
		/// </summary>
		/// <remarks>This is an empty iterator for all items that are non-groups (char sets, tokens)</remarks>
		[Browsable(false)]
		public IEnumerable<IRuleItem> Childs
		{
			get
			{
				// Leaf items never yield children.
				yield break;
			}
		}

		/// <summary>
		/// Returns the compiled text of this particular item
		/// </summary>
		/// <returns>A string holding the compiled item</returns>
		public string GetText()
		{
			return _text;
		}

		/// <summary>
		/// Request all items to update the current item after the rule list has modified an item
		/// </summary>
		/// <param name="name">The name of the rule that the current item should refer to</param>
		/// <param name="rule">The new or modified rule object</param>
		/// <param name="current">The rule that is being edited and consequently that is the subject of this call</param>
		/// <remarks>
		/// By default, IRuleItem objects do not need to be informed of any rule because they
		/// are only about complete items and not the partial item tables.
		/// </remarks>
		public void UpdateRule(string name, RuleBase rule, string current)
		{
		}

		/// <summary>
		/// Request all items to change the underlying object associated with a specific rule list to another rulelist. This reflects a name change in a rule.
		/// </summary>
		/// <param name="oldrule">The original rule list that the item is associated with</param>
		/// <param name="newrule">The new rule list that the item is to be associated with</param>
		/// <param name="current">The rule that is being edited and consequently that is the subject of this call</param>
		public void ChangeRule(RuleBase oldrule, RuleBase newrule, string current)
		{
		}

		/// <summary>
		/// Request all items to delete the current item after the rule list has been removed from the table
		/// </summary>
		/// <param name="rule">The rule object that was etherefore removed</param>
		/// <param name="current">The rule that is being edited and consequently that is the subject of this call</param>
		/// <remarks>
		/// By default, IRuleItem objects do not need to be informed of any rule because they
		/// are only about complete items and not the partial item tables.
		/// </remarks>
		public void DeleteRule(RuleBase rule, string current)
		{
		}

		/// <summary>
		/// This method performs all the compilation based on the item's content
		/// </summary>
		/// <param name="parser">The parser object that performs the compilation</param>
		/// <remarks>
		/// This method must at least call the Parse method of the parser to make sure the input stream moves forward in
		/// its reading process.<br/>
		/// Items must also store the substring of the input stream for later usage.
		/// </remarks>
		virtual public void Build(Parser parser)
		{
			// A factory is required even when CompilableType is empty, in which case no object is
			// created.
			if(_factory != null)
			{
				// Start with the easy part - if the objecttype is provided, then we let the compilerfactory create
				// it for us.
				if(string.IsNullOrEmpty(CompilableType) == false)
				{
					// A null result from the factory raises UnknownObjectKeyException. On success
					// the create and complete events fire back to back.
					_object = _factory.CreateObject(CompilableType, this);
					if(_object == null)
						throw new UnknownObjectKeyException(CompilableType);
					OnCreateObject?.Invoke(this);
					OnCompleteObject?.Invoke(this);
				}
			}
			else
				throw new ObjectFactoryNotDefinedException();
		}
		/// <summary>
		/// Returns or sets a clear-text type string for the underlying compilable object. The object factory will use this string to determine which type exactly what is to be created
		/// </summary>
		[CategoryGlobal("CAT_COMPILER"), DisplayNameGlobal("DIS_OBJTYPE"), DescriptionGlobal("DES_OBJTYPE")]
		public string CompilableType
		{
			get; set;
		}

		/// <summary>
		/// Returns or sets the factory object to be used by the Build method to gererate a suitable compilable object
		/// </summary>
		[Browsable(false)]
		public ICompilableObjectFactory Factory
		{
			get
			{
				return this._factory;
			}
			set
			{
				this._factory = value;
			}
		}

		/// <summary>
		/// Returns the object class reflecting the code in this item. This will be the object that's also returned by the RuleTable's Build method
		/// </summary>
		[Browsable(false)]
		public ICompilableObject Object
		{
			get
			{
				return this._object;
			}
		}

		/// <summary>
		/// Updates the current object if it was changed in the building of the code continues. the objects in the object chain are replaced
		/// so we have to be able to update for this reason
		/// </summary>
		/// <param name="obj">The new object reflecting the state of the code into a CompilableObject derived class</param>
		public void UpdateObject(ICompilableObject obj)
		{
			_object = obj;
		}

		/// <summary>
		/// Gets or sets the color that the word will be printed in. This color is also used for the Compilable Object contents.
		/// </summary>
		[CategoryGlobal("CAT_DISPLAY"), DisplayNameGlobal("DIS_COLOR"), DescriptionGlobal("DES_COLOR")]
		public Color ForeColor
		{
			get
			{
				return Color.FromArgb(this._color);
			}
			set
			{
				this._color = value.ToArgb();
			}
		}

		/// <summary>
		/// Gets or sets the index for this item as it appears in its parent object.
		/// </summary>
		[Browsable(false)]
		public int ItemIndex
		{
			get; set;
		}

		/// <summary>
		/// This method returns the items available to be performed on this item. The argument defines whether the request
		/// comes from a context edit screen in which case less options are available compared to the toolbar icons.
		/// </summary>
		/// <returns>A collection of ToolStripItems that need to be added</returns>
		public IEnumerable<ToolStripItem> EditOptions(IEditableItem parent, IEditableItem gparent, IRuleItemClipboard clipboard)
		{
			// Menu order is Delete, then Cut/Copy, then Enlist/Extract, then Up/Down, with
			// separators between groups.
			ToolStripMenuItem ti = new ToolStripMenuItem(Resources.OPT_DELETE);
			ti.Tag = EditActions.Delete;
			yield return ti;
			// Cut and Copy are offered only for copyable items when a clipboard is supplied.
			if(CanCopy && clipboard != null)
			{
				yield return new ToolStripSeparator();
				ti = new ToolStripMenuItem(Resources.OPT_CUT);
				ti.Tag = EditActions.Cut;
				yield return ti;
				ti = new ToolStripMenuItem(Resources.OPT_COPY);
				ti.Tag = EditActions.Copy;
				yield return ti;
			}
			yield return new ToolStripSeparator();
			ti = new ToolStripMenuItem(Resources.OPT_ENLIST);
			ti.Tag = EditActions.Enlist;
			yield return ti;
			// Extract is offered only when there is a grandparent to move into.
			if(gparent != null)
			{
				ti = new ToolStripMenuItem(Resources.OPT_EXTRACT);
				ti.Tag = EditActions.Extract;
				yield return ti;
			}
			yield return new ToolStripSeparator();
			ti = new ToolStripMenuItem(Resources.OPT_MOVEUP);
			ti.Tag = EditActions.Up;
			yield return ti;
			ti = new ToolStripMenuItem(Resources.OPT_MOVEDOWN);
			ti.Tag = EditActions.Down;
			yield return ti;
		}

		/// <summary>
		/// Performs the desired action over the object
		/// </summary>
		/// <param name="action">The action item selected from the Toolbar or contextmenu</param>
		/// <param name="parent">The parent collection object of the current item</param>
		/// <param name="gparent">The grand parent collection object of the current item</param>
		/// <param name="clipboard">A clipboard object that can be used to cut/paste items</param>
		/// <returns>True when the rule must be refreshed in the table, which no item action asks for</returns>
		public bool PerformAction(ToolStripItem action, IEditableItem parent, IEditableItem gparent, RuleTable rules, IRuleItemClipboard clipboard)
		{
			if(action.Tag is EditActions)
				switch((EditActions)action.Tag)
				{
				case EditActions.Delete:
					// Delete our item and, when it cannot be copied, also its rule table entry
					parent.RemoveChild(this.ItemIndex);
					// A non-copyable item is also removed from the rule table.
					if(this.CanCopy == false)
						rules.RemoveItem(this);
					break;
				case EditActions.Cut:
					// Cut relies on a clipboard being present, which the menu only offers in that
					// case.
					parent.RemoveChild(this.ItemIndex);
					// Save the new item to the clipboard
					clipboard.SetData(this);
					break;
				case EditActions.Copy:
					// Save the new item to the clipboard
					clipboard.SetData(this);
					break;
				case EditActions.Enlist:
					// Enlist wraps this item in a new list that shares its factory, and puts the
					// list at this item's index.
					RuleItemList l = new RuleItemList();
					l.Factory = this._factory;
					l.Add(this);
					parent.ReplaceChild(ItemIndex, l);
					break;
				case EditActions.Extract:
					if(gparent != null)
					{
						// Add this to the grand parent collection
						gparent.InsertAfter(parent.ItemIndex, this);
						// Remove this from the parent collection
						parent.RemoveChild(ItemIndex);
					}
					break;
				case EditActions.Up:
					parent.MoveUp(ItemIndex);
					break;
				case EditActions.Down:
					parent.MoveDown(ItemIndex);
					break;
				}
			// Always returns false, whatever the action.
			return false;
		}

		/// <summary>
		/// This method is able to add an item to the list of childs
		/// </summary>
		/// <param name="item">The item that is to be added</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public void AddChild(IRuleItem item)
		{
			// Leaf items have no children, so every structural edit throws NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes an item at the given position from the list of childs
		/// </summary>
		/// <param name="item">The position that is to be removed</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public void RemoveChild(int item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Replaces an item at the given position with the second given item
		/// </summary>
		/// <param name="item1">The position that is to be replaced</param>
		/// <param name="item2">The new item that will replace the old item</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public void ReplaceChild(int item1, IRuleItem item2)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Inserts the second item after the position of the first
		/// </summary>
		/// <param name="item1">The position after which the insert is to take place</param>
		/// <param name="item2">The item that will be inserted</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public void InsertAfter(int item1, IRuleItem item2)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Moves the current item one item lower in the list
		/// </summary>
		/// <param name="item">The item to move</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public void MoveUp(int item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Moves the current item one item higher in the list
		/// </summary>
		/// <param name="item">The item to move</param>
		/// <remarks>
		/// This method is used to normalize the programming model for the editor (treating all groups of items equal)
		/// </remarks>
		public void MoveDown(int item)
		{
			throw new NotSupportedException();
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
		public bool ValidateType(Type t, bool generic)
		{
			// Leaf items accept no child types.
			return false;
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
		abstract public bool Matches(Parser parser);

		/// <summary>
		/// Measures the size that the item takes up on the graphics device using the given fonts
		/// </summary>
		/// <param name="gr">The Graphics object that can be used for drawing the objects onto the screen</param>
		/// <param name="fextra">The Font that can be used for displaying the structural and syntactical part of the object on the target device</param>
		/// <param name="fmain">The Font that can be used for displaying the object part of the object on the target device</param>
		/// <returns>A surface object defining the width and height that the item will occupy on the screen</returns>
		abstract public SizeF Measure(Graphics gr, Font fextra, Font fmain);

		/// <summary>
		/// Draws the object onto the target device at the given position using the fonts given in the call
		/// </summary>
		/// <param name="gr">The Graphics object that can be used for drawing the objects onto the screen</param>
		/// <param name="x">The x position on the graphics object where the drawing must take place</param>
		/// <param name="y">The y position on the graphics object where the drawing must take place</param>
		/// <param name="fextra">The Font that can be used for displaying the structural and syntactical part of the object on the target device</param>
		/// <param name="fmain">The Font that can be used for displaying the object part of the object on the target device</param>
		abstract public void Draw(Graphics gr, float x, float y, Font fextra, Font fmain);

		/// <summary>
		/// This flag will indicate whether the item can be carried on to the clipboard for a later insert
		/// </summary>
		[Browsable(false)]
		abstract public bool CanCopy { get; }
	}
}
