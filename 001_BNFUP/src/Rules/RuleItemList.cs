using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BNFUP.Attributes;
using BNFUP.Controls;
using BNFUP.Interfaces;
using BNFUP.Properties;

namespace BNFUP.Rules {

    [Serializable]
    public class RuleItemList : SimpleRuleItemList, IRuleItem, IItemDrawing, ICompilableObjectGenerator, IEditableItem {

        private String _text;
        private int _color = Color.Black.ToArgb();
        private bool _completed = false;

        [NonSerialized]
        private ICompilableObject _object = null;
        [NonSerialized]
        private ICompilableObjectFactory _factory = null;

        /// <summary>
        /// Called when the object is created by the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public event ObjectCreatedHandler OnCreateObject = null;

        /// <summary>
        /// Called when the object is discarded by the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public event ObjectCreatedHandler OnDiscardObject = null;

        /// <summary>
        /// Called when the object is fully built by the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public event ObjectCreatedHandler OnCompleteObject = null;

        /// <summary>
        /// Constructor for objects
        /// </summary>
        public RuleItemList() : base() {
        }

        #region IRuleItem implementation

        /// <summary>
        /// Set or query whether the item is fully completed
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Completed {
            get {
                return _completed;
            }
            set {
                _completed = value;
                // Marking the list incomplete clears all three event handler lists and passes the
                // flag down to nested lists, so a later build starts without stale handlers.
                // Setting true does not touch children.
                if (!_completed) {
                    OnCompleteObject = null;
                    OnCreateObject = null;
                    OnDiscardObject = null;
                    foreach (IRuleItem t in this) {
                        if ((t is RuleItemList)
                            || (t is TokenList)) {
                            t.Completed = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates the token is optional
        /// </summary>
        [CategoryGlobal("CAT_SYNTAX")]	// this will set its category
        [DisplayNameGlobal("DIS_OPTIONAL")]
        [DescriptionGlobal("DES_OPTIONAL")]
        public bool Optional {
            get;
            set;
        }

        /// <summary>
        /// Gets a description of the object type
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public String Description {
            get {
                return Resources.DES_ITEMLIST;
            }
        }

        /// <summary>
        /// Returns a list of child objects this list contains
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IEnumerable<IRuleItem> Childs {
            get {
                foreach (IRuleItem r in this) {
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Extracts the text for the current match
        /// </summary>
        /// <returns>The text that the object has matched</returns>
        public String GetText() {
            return _text;
        }

        /// <summary>
        /// Update rule references where the name of the rule matches
        /// </summary>
        /// <param name="name">The name of the rule to update</param>
        /// <param name="rule">The rule object to substitute</param>
        /// <param name="current">The name of the rule being updated</param>
        public void UpdateRule(String name, RuleBase rule, String current) {
            for (int t = 0; t < this.Count; t++) {
                if (this[t] is TempRule) {
                    // The name comparison is case sensitive. Placeholder rules are swapped for the
                    // real rule here, while every other item is searched recursively.
                    if (String.Compare(name, ((TempRule)this[t]).Name, false) == 0) {
                        this[t] = rule;
                    }
                } else {
                    this[t].UpdateRule(name, rule, current);
                }
            }
        }

        /// <summary>
        /// Update rule references where the rule object matches
        /// </summary>
        /// <param name="oldrule">The rule object to replace</param>
        /// <param name="newrule">The new rule object to use in its place</param>
        /// <param name="current">The name of the rule being updated</param>
        public void ChangeRule(RuleBase oldrule, RuleBase newrule, String current) {
            for (int t = 0; t < this.Count; t++) {
                // Matching is by reference, not by name. A replaced item is not searched further.
                if (base[t] == oldrule) {
                    base[t] = newrule;
                } else {
                    this[t].ChangeRule(oldrule, newrule, current);
                }
            }
        }

        /// <summary>
        /// Delete rule references when the rule object matches
        /// </summary>
        /// <param name="rule">The rule object to delete</param>
        /// <param name="current">The name of the rule being updated</param>
        public void DeleteRule(RuleBase rule, String current) {
            // The loop runs backwards so RemoveAt does not shift items that have not been visited
            // yet.
            for (int t = this.Count - 1; t >= 0; t--) {
                if (base[t] == rule) {
                    RemoveAt(t);
                } else {
                    this[t].DeleteRule(rule, current);
                }
            }
        }

        /// <summary>
        /// Indicates that the list matches the rule from the current point onwards
        /// </summary>
        /// <param name="parser">The parser to use</param>
        /// <returns>True if the match is successful</returns>
        public bool Matches(Parser parser) {
            // The list counts as matching as soon as one item matches; leading optional items that
            // fail are skipped, and the first non-optional item that fails ends the search. An
            // empty list never matches.
            if (this.Count > 0) {
                for (int t = 0; t < Count; t++) {
                    if (this[t].Matches(parser)) {
                        return true;
                    }
                    if (!this[t].Optional) {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a compilable object for the rule list
        /// </summary>
        /// <param name="parser">The parser to use</param>
        /// <exception cref="Exceptions.ObjectFactoryNotDefinedException">Missing Factory object setting</exception>
        /// <exception cref="Exceptions.UnknownObjectKeyException">Invalid CompilableType setting</exception>
        public void Build(Parser parser) {

            // Keeps the object from before this build so a failed or discarded attempt can put it
            // back; nested or repeated builds of the same list would otherwise lose the earlier
            // object.
            ICompilableObject obj = _object;

            if (_factory != null) {

                if (!String.IsNullOrEmpty(CompilableType)) {
                    _object = _factory.CreateObject(CompilableType, this);
                    if (_object == null) {
                        throw new Exceptions.UnknownObjectKeyException(CompilableType);
                    }
                    OnCreateObject?.Invoke(this);
                }
            } else {
                throw new Exceptions.ObjectFactoryNotDefinedException();
            }

            // Build order: the factory check and object creation happen before the save point, so
            // a missing factory or unknown CompilableType throws without leaving a save point on
            // the parser.
            parser.SavePosition();

            // A failing optional child is swallowed and building goes on with the next child, so
            // optional children may leave no trace in the built object.
            foreach (IRuleItem item in this) {
                try {
                    item.Build(parser);
                } catch {

                    // If the item encounters an error and its not declared as optional

                    if (!item.Optional) {
                        // When this list is optional, a failed required child rewinds the parser
                        // to the save point, puts the earlier object back and returns normally, so
                        // the caller sees no error and no input consumed.
                        if (Optional) {

                            // Restore and discard object

                            parser.RestorePosition();

                            // Discard is raised only when a CompilableType is set, because only
                            // then was a new object created and OnCreateObject raised.
                            if (!String.IsNullOrEmpty(CompilableType)) {
                                OnDiscardObject?.Invoke(this);
                                _object = obj;
                            }

                            // Finish here

                            return;
                        }
                        // If the parent is also not optional then throw the 
                        // exception until we get to an optional list
                        parser.DiscardSavePoint();

                        if (!String.IsNullOrEmpty(CompilableType)) {
                            OnDiscardObject?.Invoke(this);
                            _object = obj;
                        }

                        // The rethrow keeps the original exception, so it travels up until some
                        // optional list catches it.
                        throw;
                    }
                }
            }

            // The text matched by the whole list is whatever the parser returns when the save
            // point is discarded; it is set only on success, so after a failure GetText still
            // gives the text from the last successful build.
            _text = parser.DiscardSavePoint();

            if (!String.IsNullOrEmpty(CompilableType)) {
                OnCompleteObject?.Invoke(this);
            }
        }
        #endregion

        #region ICompilableObjectGenerator implementation

        /// <summary>
        /// Get or set the type of object to create when compiled
        /// </summary>
        [CategoryGlobal("CAT_COMPILER")]
        [DisplayNameGlobal("DIS_OBJTYPE")]
        [DescriptionGlobal("DES_OBJTYPE")]
        public String CompilableType {
            get;
            set;
        }

        /// <summary>
        /// Get or set the factory to use when creating the object
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICompilableObjectFactory Factory {
            get {
                return _factory;
            }
            set {
                _factory = value;
                // Setting the factory is passed down to every child that can generate objects. The
                // inequality check avoids setting it again on children that already hold the same
                // factory.
                foreach (IRuleItem item in this) {
                    // If a list, then recursively call to set the factory
                    if (item is ICompilableObjectGenerator) {
                        if (((ICompilableObjectGenerator)item).Factory != value) {
                            ((ICompilableObjectGenerator)item).Factory = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the object that was built or created by this item
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICompilableObject Object {
            get {
                return _object;
            }
        }

        /// <summary>
        /// Update the object for the outer list's compile phase
        /// </summary>
        public void UpdateObject(ICompilableObject obj) {
            this._object = obj;
        }
        #endregion

        #region IItemDrawing implementation

        /// <summary>
        /// Get or set the foreground color of the token
        /// </summary>
        [CategoryGlobal("CAT_DISPLAY")]			// This will set the category ...
        [DisplayNameGlobal("DIS_COLOR")]
        [DescriptionGlobal("DES_COLOR")]
        public Color ForeColor {
            get {
                return Color.FromArgb(_color);
            }
            set {
                _color = value.ToArgb();
            }
        }

        /// <summary>
        /// Measures the output size of the item
        /// </summary>
        /// <param name="gr">The graphics context to use</param>
        /// <param name="fextra">The font for decorations</param>
        /// <param name="fmain">The font for items</param>
        public SizeF Measure(Graphics gr, Font fextra, Font fmain) {
            SizeF space = gr.MeasureString(" ", fextra);
            float w = 0.0f;
            float h = space.Height;
            int n = 0;
            foreach (IRuleItem item in this) {
                if (item is IItemDrawing) {
                    IItemDrawing d = item as IItemDrawing;
                    w += d.Measure(gr, fextra, fmain).Width;
                    n++;
                }
            }

            float opt = 0.0f;

            if (this.Optional) {
                opt = gr.MeasureString("[ ", fextra).Width + gr.MeasureString(" ]", fextra).Width;
            }

            // Items are separated by one space of the decoration font, so n items need n-1 gaps.
            // For example, three items of width 40 with a space of 5 give 120 + 10 = 130 plus the
            // bracket widths. With no drawable items, n-1 is -1 and one space width is taken off.
            return new SizeF(w + opt + (n - 1) * space.Width, h);
        }

        /// <summary>
        /// Draws this item
        /// </summary>
        /// <param name="gr">The graphics object to use</param>
        /// <param name="x">The x coordinate of the left edge</param>
        /// <param name="y">The y coordinate of the top edge</param>
        /// <param name="fextra">The font for decorations</param>
        /// <param name="fmain">The font for items</param>
        public void Draw(Graphics gr, float x, float y, Font fextra, Font fmain) {
            SizeF space = gr.MeasureString(" ", fextra);

            if (this.Optional) {
                gr.DrawString("[ ", fextra, Brushes.Black, x, y);
                x += gr.MeasureString("[ ", fextra).Width;
            }

            for (int t = 0; t < this.Count; t++) {
                if (this[t] is IItemDrawing) {
                    IItemDrawing d = this[t] as IItemDrawing;
                    d.Draw(gr, x, y, fextra, fmain);
                    // The advance uses Measure, so drawing lines up with the width Measure reports
                    // for the whole list.
                    x += d.Measure(gr, fextra, fmain).Width;
                    // The gap test uses the position in the whole list, not only the drawable
                    // items, so a trailing item that cannot be drawn still leaves a gap before it.
                    if (t < this.Count - 1) {
                        x += space.Width;
                    }
                }
            }

            if (this.Optional) {
                gr.DrawString(" ]", fextra, Brushes.Black, x, y);
            }
        }
        #endregion

        #region IEditableItem implementation
        /// <summary>
        /// Indicates whether or not this item can be copied or cut
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool CanCopy {
            // The list can be copied only if every editable child can be copied; children that are
            // not editable are ignored. An empty list can be copied.
            get {
                foreach (IRuleItem b in this) {
                    if (b is IEditableItem) {
                        if (!((IEditableItem)b).CanCopy) {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Get or set the index of the current item
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int ItemIndex {
            get;
            set;
        }

        /// <summary>
        /// Get the list of edit options for this item
        /// </summary>
        /// <param name="clipboard">The clipboard</param>
        /// <returns>An array of items or null, see IEditableItem</returns>
        public IEnumerable<ToolStripItem> EditOptions(IEditableItem parent, IEditableItem gparent, IRuleItemClipboard clipboard) {
            ToolStripItem ti;

            ti = new ToolStripMenuItem(Resources.OPT_NEW);
            ti.Tag = EditActions.New;
            yield return ti;

            ti = new ToolStripMenuItem(Resources.OPT_DELETE);
            ti.Tag = EditActions.Delete;
            yield return ti;

            ti = new ToolStripMenuItem(Resources.OPT_FREE);
            ti.Tag = EditActions.Free;
            yield return ti;

            bool cc = CanCopy;

            if (cc && clipboard != null) {
                yield return new ToolStripSeparator();
                ti = new ToolStripMenuItem(Resources.OPT_CUT);
                ti.Tag = EditActions.Cut;
                yield return ti;
                ti = new ToolStripMenuItem(Resources.OPT_COPY);
                ti.Tag = EditActions.Copy;
                yield return ti;
            }

            // Paste is offered only when the clipboard actually returns an item. The separator is
            // added here only when the cut and copy block did not add one already.
            if (clipboard != null && clipboard.ContainsData) {
                IRuleItem test = clipboard.GetData();
                if (test != null) {
                    if (!cc) {
                        yield return new ToolStripSeparator();
                    }
                    ti = new ToolStripMenuItem(Resources.OPT_PASTE);
                    ti.Tag = EditActions.Paste;
                    yield return ti;
                }
            }

            yield return new ToolStripSeparator();

            ti = new ToolStripMenuItem(Resources.OPT_ENLIST);
            ti.Tag = EditActions.Enlist;
            yield return ti;

            // Extract needs a grandparent to move this list into, so it is offered only when one
            // exists.
            if (gparent != null) {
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
        /// Handle the selection of an edit menu item
        /// </summary>
        /// <param name="clipboard">The clipboard</param>
        /// <param name="rules">The rule table</param>
        /// <param name="action">The item clicked</param>
        /// <returns>True if we need to recalculate the diagram height, false otherwise</returns>
        public bool PerformAction(ToolStripItem action, IEditableItem parent, IEditableItem gparent, RuleTable rules, IRuleItemClipboard clipboard) {

            if (action.Tag is EditActions) {

                switch ((EditActions)action.Tag) {

                    case EditActions.Delete:
                        parent.RemoveChild(this.ItemIndex);
                        break;

                    case EditActions.Cut:
                        parent.RemoveChild(this.ItemIndex);
                        clipboard.SetData(this);
                        break;

                    case EditActions.Copy:
                        clipboard.SetData(this);
                        break;

                    case EditActions.Paste:
                        // Paste gives the pasted item this list's factory first, then restores it
                        // through the rule table. The type tests run in order, so an item that
                        // matches an earlier type never reaches a later branch. Pasted lists are
                        // marked incomplete and linked into the rule table.
                        if (clipboard.ContainsData) {
                            IRuleItem data = clipboard.GetData();
                            if (data is ICompilableObjectGenerator) {
                                ((ICompilableObjectGenerator)data).Factory = _factory;
                            }
                            if (data is ItemBase) {
                                this.AddChild(rules.RestoreItem(data));
                            } else if (data is TokenList) {
                                data.Completed = false;
                                TokenList lst = rules.RestoreItem(data) as TokenList;
                                rules.LinkItem(lst);
                                AddChild(lst);
                            } else if (data is RuleBase) {
                                RuleBase lst = rules.RestoreItem(data) as RuleBase;
                                AddChild(lst);
                            } else if (data is RuleItemList) {
                                RuleItemList lst = rules.RestoreItem(data) as RuleItemList;
                                lst.Completed = false;
                                AddChild(lst);
                                rules.LinkItem(lst);
                            }
                        }
                        break;

                    case EditActions.Enlist:
                        RuleItemList newlist = new RuleItemList();
                        newlist.Factory = _factory;
                        // Enlist wraps this list in a new list that takes its place in the parent
                        // and shares this list's factory.
                        newlist.Add(this);
                        parent.ReplaceChild(this.ItemIndex, newlist);
                        break;

                    case EditActions.Extract:
                        if (gparent != null) {
                            // Extract inserts into the grandparent before removing from the
                            // parent, so this list always has an owner during the move.
                            gparent.InsertAfter(parent.ItemIndex, this);
                            parent.RemoveChild(this.ItemIndex);
                        }
                        break;

                    case EditActions.Free:
                        // Free copies the children into the parent right after this list, keeping
                        // their order, and only then removes this list by its own index, which the
                        // inserts after it do not shift.
                        int ix = this.ItemIndex + 1;
                        foreach (IRuleItem c in this) {
                            parent.InsertAfter(ix++, c);
                        }
                        parent.RemoveChild(this.ItemIndex);
                        break;

                    case EditActions.Up:
                        parent.MoveUp(this.ItemIndex);
                        break;

                    case EditActions.Down:
                        parent.MoveDown(this.ItemIndex);
                        break;

                    case EditActions.New:
                        dlgItems dlg = new dlgItems();
                        dlg.ListOwner = this;
                        dlg.Rules = rules;
                        // The new item dialog gets the current count so an item can be added at
                        // the end of this list.
                        dlg.InsertTop = Count;
                        if (dlg.ShowDialog() == DialogResult.OK) {
                            IRuleItem item = dlg.SelectedObject;
                            if (item is ICompilableObjectGenerator) {
                                ((ICompilableObjectGenerator)item).Factory = _factory;
                            }
                            // Items of type ItemBase are added to the rule table; any other item
                            // is only linked to it.
                            if (item != null) {
                                this.InsertAfter(dlg.InsertPos, item);
                                if (item is ItemBase) {
                                    rules.AddItem(item);
                                } else {
                                    rules.LinkItem(item);
                                }
                            }
                        }
                        dlg.Dispose();
                        break;
                }
            }

            // Always returns false, so none of these actions asks for the diagram height to be
            // recalculated.
            return false;
        }

        /// <summary>
        /// Add an item to the list
        /// </summary>
        public void AddChild(IRuleItem item) {
            this.Add(item);
        }

        /// <summary>
        /// Remove an item from the list
        /// </summary>
        public void RemoveChild(int item) {
            RemoveAt(item);
        }

        /// <summary>
        /// Replace an item from the list
        /// </summary>
        public void ReplaceChild(int item1, IRuleItem item2) {
            this[item1] = item2;
        }

        /// <summary>
        /// Insert an item into the list
        /// </summary>
        public void InsertAfter(int item1, IRuleItem item2) {
            Insert(item1, item2);
        }

        /// <summary>
        /// Move an item up in the list
        /// </summary>
        public void MoveUp(int item) {
            // Moving the first item up or the last item down does nothing.
            if (item > 0) {
                IRuleItem temp = this[item - 1];
                this[item - 1] = this[item];
                this[item] = temp;
            }
        }

        /// <summary>
        /// Move an item down in the list
        /// </summary>
        public void MoveDown(int item) {
            if (item < this.Count - 1) {
                IRuleItem temp = this[item + 1];
                this[item + 1] = this[item];
                this[item] = temp;
            }
        }

        public bool ValidateType(Type t, bool generic) {
            // Returns false only when generic is true and the type derives from RuleBase; every
            // other case is accepted.
            if (!generic || !(t.IsSubclassOf(typeof(RuleBase)))) {
                return true;
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// We need to remember the objects that were created, in order to create
    /// the correct list object later.  This can be one of many IRuleItems.  We don't
    /// store these as IRuleItems, though, because they may be embedded within another list 
    /// and we don't know whether we should build them in a StartRule or a Rule method.
    /// </summary>
    class CompilerObject {

        /// <summary>
        /// Pairs a built object with the generator that created it, so the right list object can be
        /// made later without keeping the item itself.
        /// </summary>
        public CompilerObject(ICompilableObjectGenerator owner, ICompilableObject obj) {
            this.Owner = owner;
            this.Object = obj;
        }

        /// <summary>
        /// The owner is the item that caused the object to come into existence
        /// </summary>
        public ICompilableObjectGenerator Owner { get; set; }

        /// <summary>
        /// The built object will be one created by this item only
        /// </summary>
        public ICompilableObject Object { get; set; }


    }
}
