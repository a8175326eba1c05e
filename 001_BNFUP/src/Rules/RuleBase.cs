using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BNFUP.Attributes;
using BNFUP.Interfaces;
using BNFUP.Exceptions;
using BNFUP.Properties;
using BNFUP.Controls;


namespace BNFUP.Rules
{
    /// <summary>
    /// Basic rule structure
    /// </summary>
    [Serializable]
    public abstract class RuleBase : List<IRuleItem>, IRuleItem, IItemDrawing, IRuleDrawing, ICompilableObjectGenerator, IEditableItem, IEquatable<RuleBase>, IComparable<RuleBase>
    {
        #region Events

        /// <summary>
        /// Event raised when the root status of the rule is changed
        /// </summary>
        public event RootChangedHandler OnRootChanged = null;

        /// <summary>
        /// Event raised when the compilable object is created
        /// </summary>
        [Browsable(false)]
        public event ObjectCreatedHandler OnCreateObject = null;

        /// <summary>
        /// Event raised when the compilable object is discarded
        /// </summary>
        [Browsable(false)]
        public event ObjectCreatedHandler OnDiscardObject = null;

        /// <summary>
        /// Event raised when the compilable object is completed
        /// </summary>
        [Browsable(false)]
        public event ObjectCreatedHandler OnCompleteObject = null;

        #endregion
        #region Attributes

        /// <summary>
        /// Reference to the source object factory
        /// </summary>
        [NonSerialized]
        protected ICompilableObjectFactory _factory = null;

        /// <summary>
        /// Reference to the current compilable object while the rule
        /// it is being build
        /// </summary>
        [NonSerialized]
        protected ICompilableObject _object = null;


        /// <summary>
        /// Filled by Build with the text returned when the save point is closed; GetText returns
        /// it.
        /// </summary>
        protected string _text;

        /// <summary>
        /// Color of the bar used to represent the rule in the drawing
        /// </summary>
        protected int _color = Color.Black.ToArgb();


        /// <summary>
        /// Value that indicates if this rule is the root rule for the whole grammar
        /// </summary>
        protected bool _root = false;

        /// <summary>
        /// Value that indicates if the rule is completed and ready for the parsing
        /// </summary>
        protected bool _completed = false;

        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new rule with default name
        /// </summary>
        public RuleBase()
            : base()
        {
            // RuleChain.CanCopy refuses rules that still carry this default name.
            Name = Resources.NAME_DEFAULT;
        }

        /// <summary>
        /// Creates a new rule with a given name
        /// </summary>
        /// <param name="name">The name of the new rule as it belongs in the grammar</param>
        public RuleBase(string name)
            : base()
        {
            Name = name;
        }

        #endregion
        #region List<IRuleItem> : Overloaded functions for List collection class

        /// <summary>
        /// Capacity of the list
        /// </summary>
        [Browsable(false)]
        public new int Capacity
        {
            // Redeclared only to carry Browsable(false); reads and writes go straight to List.
            get
            {
                return base.Capacity;
            }
            set
            {
                base.Capacity = value;
            }
        }

        /// <summary>
        /// Size of the list
        /// </summary>
        [Browsable(false)]
        public new int Count
        {
            get
            {
                return base.Count;
            }
        }
        #endregion
        #region IRuleItem Members

        /// <summary>
        /// Name
        /// </summary>
        [CategoryGlobal("CAT_SYNTAX")]
        [DisplayNameGlobal("DIS_NAME")]
        [DescriptionGlobal("DES_NAME")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Value that indicates the type of grammar for internal updating and completion
        /// </summary>
        [Browsable(false)]
        public virtual bool Multiple { get { return false; } }

        /// <summary>
        /// Text representation of the rule
        /// </summary>
        [Browsable(false)]
        public abstract string Description { get; }

        /// <summary>
        /// Returns a boolean value to check if this item
        /// has been matched
        /// </summary>
        /// <param name="parser">Reference to main parser</param>
        /// <returns>True when matches</returns>
        public abstract bool Matches(Parser parser);


        /// <summary>
        /// Value that indicates if this rule is the root rule for the whole grammar
        /// </summary>
        [CategoryGlobal("CAT_SYNTAX")]
        [DisplayNameGlobal("DIS_ROOT")]
        [DescriptionGlobal("DES_ROOT")]
        public bool Root
        {
            get
            {
                return _root;
            }
            set
            {
                // The value is stored only while an OnRootChanged handler is attached; without one
                // the assignment is dropped. The Simplify and Alternatives actions therefore set
                // Root only after RefreshRule.
                if (OnRootChanged != null)
                {
                    _root = value;
                    OnRootChanged(this); // Notify change of root rule
                }
            }
        }

        /// <summary>
        /// Enumerator with the child rules of this rule
        /// </summary>
        [Browsable(false)]
        public IEnumerable<RuleBase> ChildRules
        {
            get
            {
                // Yields only children that are rules, skipping plain items.
                foreach (IRuleItem it in this)
                {
                    if (it is RuleBase) yield return (it as RuleBase);
                }
            }
        }


        /// <summary>
        /// Notifies the parent rule to remove the object from the
        /// hash table and discard it
        /// </summary>
        protected void DiscardObject()
        {
            // Nothing is raised without a CompilableType, matching Build, which creates no object
            // in that case.
            if (!String.IsNullOrEmpty(CompilableType))
            {
                if (OnDiscardObject != null)
                {
                    OnDiscardObject(this);
                }
            }
        }

        /// <summary>
        /// Notifies the parent rule to complete the object of the hash table
        /// </summary>
        protected void CompleteObject()
        {
            if (!String.IsNullOrEmpty(CompilableType))
            {
                if (OnCompleteObject != null)
                {
                    OnCompleteObject(this);
                }
            }
        }


        /// <summary>
        /// Enumerator with the child elements of this rule
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IRuleItem> Childs
        {
            get
            {
                foreach (IRuleItem it in this)
                {
                    yield return it;
                }
            }
        }

        /// <summary>
        /// Value that indicates if the rule is completed and ready for the parsing
        /// </summary>
        [Browsable(false)]
        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                _completed = value;

                // Clearing Completed also drops every subscriber of all four events, so handlers
                // must be attached again afterwards. The paste and Alternatives actions clear it
                // before linking the item to the table.
                if (!_completed)
                {
                    OnCreateObject = null;
                    OnCompleteObject = null;
                    OnDiscardObject = null;
                    OnRootChanged = null;
                }
            }
        }

        /// <summary>
        /// Value for optional items
        /// </summary>
        [Browsable(false)]
        public bool Optional
        {
            // Rules are never optional; assignments are ignored.
            get { return false; }
            set { }
        }

        /// <summary>
        /// Gets the string of the last parsed rule
        /// </summary>
        /// <returns>Last matched text</returns>
        public string GetText()
        {
            return _text;
        }


        /// <summary>
        /// Replaces an incompleted rule by its ending declaration.
        /// Used in the rule table to convert a tentive list into 
        /// a completed rule after its closure tag has been found.
        /// </summary>
        /// <param name="rule">Ending rule declaration for the tentive one</param>
        public void UpdateRule(string name, RuleBase rule, string current)
        {
            // The current string is the path of rule names already visited, each wrapped in
            // braces, so grammars whose rules refer back to themselves stop instead of recursing
            // forever. Example: A holds B and B holds A; A is entered with "", B with "{A}", and
            // the inner A sees "{A}{B}" and returns. Distinct rules that share a name also stop
            // each other.
            if (current.Contains("{" + Name + "}")) return;
            for (int i = 0; i < Count; i++)
            {
                TempRule rt = base[i] as TempRule;
                if (rt != null)
                {
                    // Placeholders are matched by name with case-sensitive comparison. The
                    // replacement is stored in place and is not descended into on this pass.
                    if (string.Compare(name, rt.Name, false) == 0)
                    {
                        base[i] = rule;
                    }
                }
                else
                {
                    base[i].UpdateRule(name, rule, current + "{" + Name + "}");
                }
            }
        }

        /// <summary>
        /// Changes the old rule for the new one
        /// </summary>
        /// <param name="oldrule">Reference to old rule to be replaced</param>
        /// <param name="newrule">Reference to new rule</param>
        public void ChangeRule(RuleBase oldrule, RuleBase newrule, string current)
        {
            // Same path guard as UpdateRule. Children are compared by reference, so only that
            // exact instance is swapped; every slot holding it is replaced.
            if (current.Contains("{" + Name + "}")) return;
            for (int i = 0; i < Count; i++)
            {
                if (base[i] == oldrule)
                {
                    base[i] = newrule;
                }
                else
                {
                    base[i].ChangeRule(oldrule, newrule, current + "{" + Name + "}");
                }
            }
        }

        /// <summary>
        /// Removes every reference to a rule from this rule and its children
        /// </summary>
        /// <param name="rule">Reference to the rule to be removed</param>
        public void DeleteRule(RuleBase rule, string current)
        {
            if (current.Contains("{" + Name + "}")) return;
            // Walks backwards so RemoveAt never shifts an index that is still to be visited, and
            // every occurrence of the rule is removed.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (base[i] == rule)
                {
                    RemoveAt(i);
                }
                else
                {
                    base[i].DeleteRule(rule, current + "{" + Name + "}");
                }
            }
        }


        /// <summary>
        /// Builds its compilable object using the source factory
        /// </summary>
        /// <param name="parser">Reference to the source text parser</param>
        /// <returns>Reference to the new compilable object</returns>
        public virtual void Build(Parser parser)
        {
            // A missing factory throws even when CompilableType is empty and no object would be
            // made. The factory is not serialized, so after loading it must be set again before
            // building.
            if (_factory != null)
            {
                if (!String.IsNullOrEmpty(CompilableType))
                {
                    _object = Factory.CreateObject(CompilableType, this);
                    if (_object == null) throw new UnknownObjectKeyException(CompilableType);

                    // Raised only after _object is assigned, so handlers can read Object.
                    if (OnCreateObject != null)
                    {
                        OnCreateObject(this);
                    }
                }
            }
            else throw new ObjectFactoryNotDefinedException();
        }


        /// <summary>
        /// Type of the compilable object being built
        /// </summary>
        [CategoryGlobal("CAT_COMPILER")]
        [DisplayNameGlobal("DIS_OBJTYPE")]
        [DescriptionGlobal("DES_OBJTYPE")]
        public string CompilableType
        {
            get;
            set;
        }

        #endregion
        #region ICompilableObjectGenerator : Custom object creation

        /// <summary>
        /// Reference to the factory used to create the object
        /// </summary>
        [Browsable(false)]
        public ICompilableObjectFactory Factory
        {
            get
            {
                return _factory; // Return reference
            }
            set
            {
                // The field is set before the loop so that a child pointing back to this rule
                // already sees the new factory, and the inequality check ends the propagation.
                _factory = value; // Set new factory
                foreach (IRuleItem it in this)
                {
                    if ((it is ICompilableObjectGenerator) && (((it as ICompilableObjectGenerator).Factory != value)))
                    {
                        (it as ICompilableObjectGenerator).Factory = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reference to the last built compilable object
        /// </summary>
        [Browsable(false)]
        public ICompilableObject Object
        {
            get { return _object; }
        }

        /// <summary>
        /// Updates the reference of the compilable object being created
        /// </summary>
        /// <param name="obj">New value for the compilable object reference</param>
        public void UpdateObject(ICompilableObject obj)
        {
            _object = obj;
        }

        #endregion
        #region IItemDrawing : Drawing rules and items

        /// <summary>
        /// Color to use when drawing this item
        /// </summary>
        [CategoryGlobal("CAT_DISPLAY")]
        [DisplayNameGlobal("DIS_COLOR")]
        [DescriptionGlobal("DES_COLOR")]
        public Color ForeColor
        {
            get
            {
                // The colour is kept as an ARGB int, so a named colour such as Black comes back
                // with the same value but without its name.
                return Color.FromArgb(_color);
            }
            set
            {
                _color = value.ToArgb();
            }
        }

        /// <summary>
        /// Gets the size of the drawing for this item
        /// </summary>
        /// <param name="gr">Drawing graphics to be used</param>
        /// <param name="fextra">Font for the extra chars</param>
        /// <param name="fmain">Font for the main rule name</param>
        /// <returns></returns>
        public SizeF Measure(Graphics gr, Font fextra, Font fmain)
        {
            // Width is "<" plus name plus ">"; height comes from the name font only.
            SizeF wi = gr.MeasureString("<", fextra);
            SizeF wm = gr.MeasureString(Name, fmain);
            SizeF wf = gr.MeasureString(">", fextra);

            return new SizeF(wi.Width + wm.Width + wf.Width, wm.Height);
        }

        /// <summary>
        /// Draws this item in a graphic
        /// </summary>
        /// <param name="gr">Drawing graphics where the item is placed</param>
        /// <param name="x">Horizontal position of the item</param>
        /// <param name="y">Vertical position of the item</param>
        /// <param name="fextra">Font for the extra chars</param>
        /// <param name="fmain">Font for the main rule name</param>
        public void Draw(Graphics gr, float x, float y, Font fextra, Font fmain)
        {
            SizeF wi = gr.MeasureString("<", fextra);
            SizeF wf = gr.MeasureString(">", fextra);
            SizeF wm = gr.MeasureString(Name, fmain);
            // TempRule placeholders are drawn in red whatever ForeColor holds.
            Brush ba = new SolidBrush(this is TempRule ? Color.Red : ForeColor);

            gr.DrawString("<", fextra, Brushes.Black, x, y);
            x += wi.Width;
            gr.DrawString(Name, fmain, ba, x, y);
            x += wm.Width;
            gr.DrawString(">", fextra, Brushes.Black, x, y);
            x += wf.Width;

            ba.Dispose();
        }

        /// <summary>
        /// Gets the size of the drawing for this rule
        /// </summary>
        /// <param name="gr">Drawing graphics to be used</param>
        /// <param name="fextra">Font for the extra chars</param>
        /// <param name="fmain">Font for the main rule name</param>
        /// <returns></returns>
        public virtual SizeF MeasureRule(Graphics gr, Font fextra, Font fmain)
        {
            // Root rules use doubled brackets. Width covers brackets, name, a space, "::=" and a
            // trailing space; with "<" 6, name 40, ">" 6, space 4 and "::=" 18 it is 6+40+6+4+18+4
            // = 78. Height is that of a space in fextra.
            SizeF wi = gr.MeasureString(Root ? "<<" : "<", fextra);
            SizeF wm = gr.MeasureString(Name, fmain);
            SizeF wf = gr.MeasureString(Root ? ">>" : ">", fextra);
            SizeF ws = gr.MeasureString(" ", fextra);
            SizeF wd = gr.MeasureString("::=", fextra);

            return new SizeF(
                wi.Width + wm.Width + wf.Width + ws.Width + wd.Width + ws.Width,
                ws.Height);
        }

        /// <summary>
        /// Draws the rule in a graphic
        /// </summary>
        /// <param name="gr">Drawing graphics where the item is placed</param>
        /// <param name="x">Horizontal position of the item</param>
        /// <param name="y">Vertical position of the item</param>
        /// <param name="fextra">Font for the extra chars</param>
        /// <param name="fmain">Font for the main rule name</param>
        public virtual void DrawRule(Graphics gr, float x, float y, Font fextra, Font fmain)
        {
            SizeF wi = gr.MeasureString(Root ? "<<" : "<", fextra);
            SizeF wf = gr.MeasureString(Root ? ">>" : ">", fextra);
            SizeF wm = gr.MeasureString(Name, fmain);
            SizeF ws = gr.MeasureString(" ", fextra);
            SizeF wd = gr.MeasureString("::=", fextra);
            Brush ba = new SolidBrush(ForeColor);

            gr.DrawString(Root ? "<<" : "<", fextra, Brushes.Black, x, y);
            x += wi.Width;
            gr.DrawString(Name, fmain, ba, x, y);
            x += wm.Width;
            gr.DrawString(Root ? ">>" : ">", fextra, Brushes.Black, x, y);
            // This space is the first ws term in MeasureRule; the trailing one is left for the
            // items that follow.
            x += wf.Width + ws.Width;
            gr.DrawString("::=", fextra, Brushes.Black, x, y);

            ba.Dispose();
        }
        #endregion
        #region IRuleItem : Access to childs

        /// <summary>
        /// Checks is this item can be copied to the clipboard
        /// </summary>
        [Browsable(false)]
        public abstract bool CanCopy { get; }

        /// <summary>
        /// Adds a child item to the rule
        /// </summary>
        /// <param name="item">Item to be added</param>
        public abstract void AddChild(IRuleItem item);

        /// <summary>
        /// Removes a child item from this rule
        /// </summary>
        /// <param name="item"></param>
        public abstract void RemoveChild(int item);

        /// <summary>
        /// Replaces a child item from this rule
        /// </summary>
        /// <param name="item1">Index of item to be replaced</param>
        /// <param name="item2">Index of the item to be kept</param>
        public abstract void ReplaceChild(int item1, IRuleItem item2);

        /// <summary>
        /// Inserts an item after other
        /// </summary>
        /// <param name="item1">Index of the item used as reference</param>
        /// <param name="item2">Index of the item to insert</param>
        public abstract void InsertAfter(int item1, IRuleItem item2);

        /// <summary>
        /// Returns a boolean value that indicates if the givel type
        /// can be assigned to a rule item
        /// </summary>
        /// <param name="t">Type to be validated</param>
        /// <returns>True if it can be asigned to rule item</returns>
        public abstract bool ValidateType(Type t, bool generic);

        #endregion
        #region IEditableItem : Implements function for editable items

        /// <summary>
        /// Gets or sets the array index of the item
        /// </summary>
        [Browsable(false)]
        public int ItemIndex { get; set; }

        /// <summary>
        /// Gets the proper options for editing this item
        /// </summary>
        /// <returns>Array of options for menu</returns>
        public IEnumerable<ToolStripItem> EditOptions(IEditableItem parent, IEditableItem gparent, IRuleItemClipboard clipboard)
        {
            ToolStripMenuItem ti = new ToolStripMenuItem(Resources.OPT_NEW);
            ti.Tag = EditActions.New;
            yield return ti;

            if (parent != null)
            {
                ti = new ToolStripMenuItem(Resources.OPT_DELETE);
                ti.Tag = EditActions.Delete;

                yield return ti;
            }

            bool cc = CanCopy;
            if (cc && (clipboard != null))
            {
                yield return new ToolStripSeparator();

                if (parent != null)
                {
                    ti = new ToolStripMenuItem(Resources.OPT_CUT);
                    ti.Tag = EditActions.Cut;
                    yield return ti;
                }

                ti = new ToolStripMenuItem(Resources.OPT_COPY);
                ti.Tag = EditActions.Copy;
                yield return ti;
            }
            if (clipboard != null)
            {
                if (clipboard.ContainsData)
                {
                    IRuleItem rf = clipboard.GetData();
                    if (rf != null)
                    {
                        // On a Multiple rule, paste is offered only when the clipboard holds a
                        // RuleChain.
                        if (!Multiple || (rf is RuleChain))
                        {
                            // When the copy group was shown it already opened with a separator.
                            if (!cc) yield return new ToolStripSeparator();

                            ti = new ToolStripMenuItem(Resources.OPT_PASTE);
                            ti.Tag = EditActions.Paste;
                            yield return ti;
                        }
                    }
                }
            }

            if (parent != null)
            {
                // Enlist and Extract are hidden under a Multiple parent; Extract also needs a
                // grandparent.
                if ((!(parent is RuleBase)) || (!(parent as RuleBase).Multiple))
                {
                    yield return new ToolStripSeparator();
                    ti = new ToolStripMenuItem(Resources.OPT_ENLIST);
                    ti.Tag = EditActions.Enlist;
                    yield return ti;

                    if (gparent != null)
                    {
                        // Extract element from list
                        ti = new ToolStripMenuItem(Resources.OPT_EXTRACT);
                        ti.Tag = EditActions.Extract;
                        yield return ti;
                    }
                }
                yield return new ToolStripSeparator();

                ti = new ToolStripMenuItem(Resources.OPT_MOVEUP);
                ti.Tag = EditActions.Up;
                yield return ti;

                ti = new ToolStripMenuItem(Resources.OPT_MOVEDOWN);
                ti.Tag = EditActions.Down;
                yield return ti;
            }
            else
            {
                // Without a parent this is a top-level rule: Simplify needs a Multiple rule with
                // one child, Alternatives needs a non-Multiple rule.
                if ((Multiple) && (Count == 1))
                {
                    yield return new ToolStripSeparator();
                    ti = new ToolStripMenuItem(Resources.OPT_SIMPLIFY);
                    ti.Tag = EditActions.Simplify;
                    yield return ti;
                }
                if (!Multiple)
                {
                    yield return new ToolStripSeparator();

                    ti = new ToolStripMenuItem(Resources.OPT_ADDOPTS);
                    ti.Tag = EditActions.Alternatives;
                    yield return ti;
                }
            }
        }

        /// <summary>
        /// Performs the specified action
        /// </summary>
        /// <param name="action">Action to be performed</param>
        /// <returns>True when the rule must be refreshed in the table</returns>
        public bool PerformAction(ToolStripItem action, IEditableItem parent, IEditableItem gparent, RuleTable rules, IRuleItemClipboard clipboard)
        {
            // Items whose Tag is not an EditActions value are ignored. Only Simplify and
            // Alternatives return true, as both replace this rule in the table.
            if (action.Tag is EditActions)
            {
                switch ((EditActions)action.Tag)
                {
                    case EditActions.Delete:      // Delete this rule from its parent
                        parent.RemoveChild(ItemIndex);
                        break;

                    case EditActions.Cut:          // Puts a copy in the clipboard and removes it
                        // ItemIndex must still match this rule's position in parent when it is
                        // removed.
                        parent.RemoveChild(ItemIndex);
                        clipboard.SetData(this);
                        break;
                    case EditActions.Copy:          // Puts a copy in the clipboard
                        clipboard.SetData(this);
                        break;
                    case EditActions.Paste:        // Pastes the previoous rule from the clipboard
                        if (clipboard.ContainsData)
                        {
                            IRuleItem ri = clipboard.GetData();

                            // Elements have a different treatment
                            if (ri is ICompilableObjectGenerator)
                            {
                                (ri as ICompilableObjectGenerator).Factory = _factory;
                            }

                            // In terms of special elements:
                            // • Terminals are special items (used to link to the rule dictinoary)
                            // • TempRule are special rules (used to mark links to references)
                            if (ri is ItemBase)
                            {
                                AddChild(rules.RestoreItem(ri));         // Add item itself
                            }
                            else if (ri is TokenList)
                            {
                                // A pasted TokenList is marked incomplete before it is restored
                                // and linked.
                                ri.Completed = false;                           // Set term as incomplete

                                TokenList tlr = rules.RestoreItem(ri) as TokenList;     // Add item to dictionary
                                rules.LinkItem(tlr);                                    // Link rule set to rule table

                                AddChild(tlr);                                  // Add item itself
                            }
                            else if (ri is RuleBase)
                            {
                                AddChild(rules.RestoreItem(ri));                // Add item itself
                            }
                            else if (ri is RuleItemList)
                            {
                                RuleItemList rlr = rules.RestoreItem(ri) as RuleItemList;       // Add item to dictionary
                                // Unlike TokenList, the RuleItemList is marked incomplete on the
                                // restored instance, and it is added as a child before being
                                // linked.
                                rlr.Completed = false;                                          // Set a rule item as incomplete

                                AddChild(rlr); // Add item itself
                                rules.LinkItem(rlr);      // Link rule set to rule table
                            }
                        }
                        break;

                    case EditActions.Enlist:       // Enlist this rule to the next
                        RuleItemList rl = new RuleItemList();
                        rl.Factory = _factory;
                        rl.Add(this);
                        // The new list takes this rule's slot at ItemIndex and shares its factory.
                        parent.ReplaceChild(ItemIndex, rl);
                        break;

                    case EditActions.Extract:      // Move this rule out of its parent rule
                        if (gparent != null)
                        {
                            // The insert uses the parent's index in the grandparent; the removal
                            // uses this rule's index in the parent, which the insert leaves
                            // unchanged.
                            gparent.InsertAfter(parent.ItemIndex, this);
                            parent.RemoveChild(ItemIndex);
                        }
                        break;

                    case EditActions.Simplify:     // Substitue with new single member
                        // This action is offered only for a top-level Multiple rule with exactly
                        // one child, so index 0 exists. If that child is not a RuleBase nothing
                        // changes, yet true is still returned.
                        RuleBase t = base[0] as RuleBase;
                        if (t != null)
                        {
                            t.Name = this.Name;
                            t.CompilableType = this.CompilableType;
                            rules.RefreshRule(t, this);
                            // Copied after RefreshRule for the same reason as in Alternatives.
                            t.Root = this.Root;
                        }
                        return true;

                    case EditActions.Alternatives: // Add alternatives
                        AlternativeRules ar = new AlternativeRules(Name);
                        ar.Factory = _factory;
                        ar.CompilableType = CompilableType;
                        // The compilable type moves to the alternative list and is cleared here,
                        // so only the list creates an object for this name.
                        this.CompilableType = "";
                        rules.RefreshRule(ar, this); // Add alternative list in place of rule to be multiplied
                        // Must follow RefreshRule: a new AlternativeRules has no OnRootChanged
                        // handler, and the Root setter ignores values until one exists.
                        ar.Root = Root; // Once the table listens to the new rule
                        // Example: a rule "expr" becomes "expr1", while the new list keeps the
                        // name "expr".
                        Name += "1";    // Rename the rule
                        ar.AddChild(this); // Add the renamed rule to the alternative list
                        // Drops this rule's event handlers before LinkItem so they can be attached
                        // anew.
                        this.Completed = false;
                        rules.LinkItem(this); // Link this to the table (so it creates a new rule table list)
                        return true;

                    case EditActions.Up:           // Move this rule up
                        parent.MoveUp(ItemIndex);
                        break;

                    case EditActions.Down:         // Move this rule down
                        parent.MoveDown(ItemIndex);
                        break;

                    case EditActions.New:           // Create and insert a new element
                        dlgItems dl = new dlgItems();
                        dl.ListOwner = this;
                        dl.Rules = rules;
                        // The dialog is told the current child count as the upper insert position.
                        dl.InsertTop = this.Count;
                        if (dl.ShowDialog() == DialogResult.OK)
                        {
                            IRuleItem ir = dl.SelectedObject;
                            if (ir is ICompilableObjectGenerator)
                            {
                                (ir as ICompilableObjectGenerator).Factory = _factory;
                            }
                            if (ir != null)
                            {
                                InsertAfter(dl.InsertPos, ir);
                                // Plain items are added to the table; everything else is linked.
                                if (ir is ItemBase)
                                {
                                    rules.AddItem(ir);
                                }
                                else
                                {
                                    rules.LinkItem(ir);
                                }
                            }
                        }
                        dl.Dispose();
                        break;
                }
            }
            return false;
        }


        /// <summary>
        /// Moves up the item in its parent list
        /// </summary>
        /// <param name="item"></param>
        public void MoveUp(int item)
        {
            // Out-of-range moves at either end do nothing.
            if (item > 0)
            {
                // Switch items
                IRuleItem t = this[item - 1];
                this[item - 1] = this[item];
                this[item] = t;
            }
        }

        /// <summary>
        /// Moves down the item in its parent list
        /// </summary>
        /// <param name="item"></param>
        public void MoveDown(int item)
        {
            if (item < Count - 1)
            {
                // Switch items
                IRuleItem t = this[item + 1];
                this[item + 1] = this[item];
                this[item] = t;
            }
        }

        /// <summary>
        /// Equality is by Name with case-sensitive comparison, while CompareTo ignores case, so
        /// "Expr" and "expr" order as equal without being Equal.
        /// </summary>
        public bool Equals(RuleBase other)
        {
            return (Name == other.Name);
        }

        public int CompareTo(RuleBase other)
        {
            return String.Compare(Name, other.Name, true);
        }

        #endregion
    }
}
