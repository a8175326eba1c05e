/*
 * Models one grammar rule item that holds alternative tokens and accepts whichever one matches
 * first. During parsing, Matches only tests the tokens, while Build takes the text of the first
 * matching token, asks the factory for a compilable object and raises the create and complete
 * events. The same list draws itself as its comma-joined token names, in brackets when optional.
 * It also supplies context-menu entries whose EditActions tags PerformAction later switches on to
 * edit the parent, the grandparent and the rule table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BNFUP.Attributes;
using BNFUP.Controls;
using BNFUP.Exceptions;
using BNFUP.Interfaces;
using BNFUP.Properties;

namespace BNFUP.Rules {

    /// <summary>
    /// Determines a grouping of tokens, any of them being valid for the enclosing rule
    /// </summary>
    [Serializable]
    public class TokenList : List<Token>, IRuleItem, ICompilableObjectGenerator, IItemDrawing, IEditableItem {

        /// <summary>
        /// Null until the first Build; after that, the text of the token that matched.
        /// </summary>
        private string _text;
        /// <summary>
        /// Kept as an ARGB integer; ForeColor converts it to and from Color.
        /// </summary>
        private int _color = Color.Black.ToArgb();
        private bool _completed = false;

        /// <summary>
        /// The object and the factory are not serialized, so after deserialization Factory must be
        /// set again before Build, or Build throws ObjectFactoryNotDefinedException.
        /// </summary>
        [NonSerialized()]
        protected ICompilableObject _object = null;

        [NonSerialized()]
        protected ICompilableObjectFactory _factory = null;

        /// <summary>
        /// Build raises these events only after the factory has returned an object.
        /// </summary>
        [Browsable(false)]
        public event ObjectCreatedHandler OnCreateObject = null;
        [Browsable(false)]
        public event ObjectCreatedHandler OnDiscardObject = null;
        [Browsable(false)]
        public event ObjectCreatedHandler OnCompleteObject = null;

        public TokenList() {
        }

        /// <summary>
        /// Hides the List members behind Browsable(false) so the property grid does not show them.
        /// </summary>
        [Browsable(false)]
        public new int Capacity {
            get { return base.Capacity; }
            set { base.Capacity = value; }
        }

        [Browsable(false)]
        public new int Count {
            get { return base.Count; }
        }

        /// <summary>
        /// Token names joined by commas with no spaces, e.g. tokens A, B and C give "A,B,C";
        /// Measure and Draw use it as the visible text.
        /// </summary>
        private string Options {
            get {
                List<string> options = new List<string>();
                foreach (Token t in this)
                    options.Add(t.Name);
                return string.Join(",", options.ToArray());
            }
        }

        [Browsable(false)]
        public bool Completed {
            get { return _completed; }
            // Setting Completed to false drops every subscriber of the three events, so earlier
            // handlers will not fire on later Builds.
            set {
                _completed = value;
                if (!_completed) {
                    OnCompleteObject = null;
                    OnCreateObject = null;
                    OnDiscardObject = null;
                }
            }
        }

        #region IRuleItem

        /// <summary>
        /// Semantic flag: indicates that this part of the rule is optional
        /// </summary>
        [CategoryGlobal("CAT_SYNTAX")]
        [DisplayNameGlobal("DIS_OPTIONAL")]
        [DescriptionGlobal("DES_OPTIONAL")]
        public bool Optional { get; set; }

        /// <summary>
        /// Returns the item's description, to be shown in a tooltip
        /// </summary>
        [Browsable(false)]
        public string Description {
            // Joins each token's ToString with ", " and puts the DES_TOKENLIST resource text and a
            // colon in front.
            get {
                string cstr = "";
                string phl = "";
                foreach (Token t in this) {
                    cstr += phl + t.ToString();
                    phl = ", ";
                }
                return Resources.DES_TOKENLIST + ": " + cstr;
            }
        }

        /// <summary>
        /// For any item that has subitems, expose them as an enumerable object
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IRuleItem> Childs {
            // Yields the tokens lazily as IRuleItem, in list order.
            get {
                foreach (Token t in this)
                    yield return t;
            }
        }

        /// <summary>
        /// Returns the compiled text from the rule interpretation
        /// </summary>
        public string GetText() {
            // Null if Build has never run.
            return _text;
        }

        /// <summary>
        /// Update a rule, in all the definitions
        /// </summary>
        public void UpdateRule(string name, RuleBase rule, string current) {
        }

        public void ChangeRule(RuleBase oldrule, RuleBase newrule, string current) {
        }

        /// <summary>
        /// Remove a rule from all definitions that reference it
        /// </summary>
        public void DeleteRule(RuleBase rule, string current) {
        }

        /// <summary>
        /// Checks whether the current positions match this item, without throwing any exception
        /// </summary>
        public bool Matches(Parser parser) {
            // Stops at the first token that matches; an empty list returns false.
            foreach (Token t in this)
                if (t.Matches(parser))
                    return true;
            return false;
        }

        /// <summary>
        /// Check whether the code in the parser matches this rule. Do not move the position.
        /// </summary>
        public void Build(Parser parser) {
            // Cleared first so a value from an earlier Build cannot hide a failed match.
            _text = "";
            // Only the first matching token is built, so list order decides between tokens that
            // both match.
            foreach (Token t in this) {
                if (t.Matches(parser)) {
                    t.Build(parser);
                    _text = t.GetText();
                    break;
                }
            }
            // A syntax error is raised both when no token matched and when the matching token
            // produced empty text.
            if (string.IsNullOrEmpty(_text))
                parser.ThrowSyntaxException();
            // A factory is required even when CompilableType is empty; in that case Build creates
            // no object and raises no events.
            if (_factory != null) {
                if (!string.IsNullOrEmpty(CompilableType)) {
                    _object = _factory.CreateObject(this.CompilableType, this);
                    // The factory returning null is reported as an unknown object key.
                    if (_object == null)
                        throw new UnknownObjectKeyException(this.CompilableType);
                    // Create and complete are raised back to back, in that order.
                    OnCreateObject?.Invoke(this);
                    OnCompleteObject?.Invoke(this);
                }
            } else
                throw new ObjectFactoryNotDefinedException();
        }
        #endregion

        #region ICompilableObjectGenerator

        /// <summary>
        /// For any item that has registered an external type, return its name
        /// </summary>
        [CategoryGlobal("CAT_COMPILER")]
        [DisplayNameGlobal("DIS_OBJTYPE")]
        [DescriptionGlobal("DES_OBJTYPE")]
        public string CompilableType { get; set; }

        /// <summary>
        /// Get or set the factory object for producing compilable objects
        /// </summary>
        [Browsable(false)]
        public ICompilableObjectFactory Factory {
            get { return _factory; }
            set {
                // The factory is passed to the tokens in the list at the time of the call; tokens
                // added later do not get it here, which is why Paste and New assign it themselves.
                _factory = value;
                foreach (Token t in this)
                    t.Factory = value;
            }
        }

        /// <summary>
        /// Get the associated object for this item, if any
        /// </summary>
        [Browsable(false)]
        public ICompilableObject Object {
            get { return _object; }
        }

        /// <summary>
        /// Set an associated object for this item
        /// </summary>
        /// <param name="obj"></param>
        public void UpdateObject(ICompilableObject obj) {
            // Replaces the object without raising any event.
            _object = obj;
        }
        #endregion

        #region IItemDrawing

        /// <summary>
        /// Proxy to allow user change the drawing color
        /// </summary>
        [CategoryGlobal("CAT_DISPLAY")]
        [DisplayNameGlobal("DIS_COLOR")]
        [DescriptionGlobal("DES_COLOR")]
        public Color ForeColor {
            get { return Color.FromArgb(_color); }
            set { _color = value.ToArgb(); }
        }

        /// <summary>
        /// Return the size taken by the object within the graphics object
        /// </summary>
        public SizeF Measure(System.Drawing.Graphics gr, Font fextra, Font fmain) {
            // Width is the names measured in fmain plus, when optional, "[ " and " ]" measured in
            // fextra; the height comes from fmain alone.
            SizeF size = gr.MeasureString(Options, fmain);
            float opt = 0;
            if (this.Optional)
                opt = gr.MeasureString("[ ", fextra).Width + gr.MeasureString(" ]", fextra).Width;
            return new SizeF(size.Width + opt, size.Height);
        }

        /// <summary>
        /// Draw the item into the Graphics object in the parameters
        /// </summary>
        public void Draw(System.Drawing.Graphics gr, float x, float y, Font fextra, Font fmain) {
            // Uses the same layout as Measure, advancing x by each measured width; the brackets
            // are always black and only the names use ForeColor.
            Brush brush = new SolidBrush(this.ForeColor);
            if (this.Optional) {
                gr.DrawString("[ ", fextra, Brushes.Black, x, y);
                x += gr.MeasureString("[ ", fextra).Width;
            }
            gr.DrawString(Options, fmain, brush, x, y);
            x += gr.MeasureString(Options, fmain).Width;
            if (this.Optional)
                gr.DrawString(" ]", fextra, Brushes.Black, x, y);
            // The brush is created for this call and released here.
            brush.Dispose();
        }

        /// <summary>
        /// True if all the children elements are tokens or simple constructs
        /// </summary>
        [Browsable(false)]
        public bool CanCopy {
            get {
                // Any token that cannot be copied blocks copying; an empty list can be copied.
                foreach (Token t in this)
                    if (!t.CanCopy) return false;
                return true;
            }
        }

        /// <summary>
        /// Child index of this item inside the parent
        /// </summary>
        [Browsable(false)]
        public int ItemIndex { get; set; }

        #endregion

        #region IEditableItem

        /// <summary>
        /// Each menu item is tagged with an EditActions value, which is what PerformAction reads
        /// back.
        /// </summary>
        public IEnumerable<ToolStripItem> EditOptions(IEditableItem parent, IEditableItem gparent, IRuleItemClipboard clipboard) {
            ToolStripMenuItem ti = new ToolStripMenuItem(Resources.OPT_NEW);
            ti.Tag = EditActions.New;
            yield return ti;
            ti = new ToolStripMenuItem(Resources.OPT_DELETE);
            ti.Tag = EditActions.Delete;
            yield return ti;
            ti = new ToolStripMenuItem(Resources.OPT_FREE);
            ti.Tag = EditActions.Free;
            yield return ti;
            // Cut and Copy are offered only when the list can be copied and a clipboard exists.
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
            // Paste is offered only for a Token or TokenList. A separator is added only when the
            // Cut/Copy group did not already add one.
            if (clipboard != null && clipboard.ContainsData) {
                IRuleItem data = clipboard.GetData();
                if (data is Token || data is TokenList) {
                    if (!cc)
                        yield return new ToolStripSeparator();
                    ti = new ToolStripMenuItem(Resources.OPT_PASTE);
                    ti.Tag = EditActions.Paste;
                    yield return ti;
                }
            }
            yield return new ToolStripSeparator();
            ti = new ToolStripMenuItem(Resources.OPT_ENLIST);
            ti.Tag = EditActions.Enlist;
            yield return ti;
            // Extract needs a grandparent to move into.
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
        /// Every action uses ItemIndex as this list's position in the parent, so it must be
        /// current. The method returns false for every action.
        /// </summary>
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
                        if (clipboard.ContainsData) {
                            IRuleItem data = clipboard.GetData();
                            // Pasted data takes this list's factory before it is added.
                            if (data is ICompilableObjectGenerator)
                                (data as ICompilableObjectGenerator).Factory = this._factory; // Update factories
                            if (data is Token) {
                                Token tok = data as Token;
                                // The token is looked up by ID in the rule table, so the list gets
                                // the table's instance rather than the clipboard object.
                                tok = rules.GetItem(tok.ID) as Token;
                                Add(tok);
                            } else if (data is TokenList) {
                                foreach (Token t in data as TokenList) {
                                    Add(rules.GetItem(t.ID) as Token);
                                }
                            }
                        }
                        break;
                    case EditActions.Enlist:
                        // Wraps this list in a new RuleItemList with the same factory and puts the
                        // wrapper at this list's index in the parent.
                        RuleItemList sseq = new RuleItemList();
                        sseq.Factory = this._factory;
                        sseq.Add(this);
                        parent.ReplaceChild(this.ItemIndex, sseq);
                        break;
                    case EditActions.Extract:
                        if (gparent != null) {
                            // Inserts this list into the grandparent at the parent's index, then
                            // removes it from the parent.
                            gparent.InsertAfter(parent.ItemIndex, this);
                            parent.RemoveChild(this.ItemIndex);
                        }
                        break;
                    case EditActions.Free:
                        // Passes each token to the parent's InsertAfter with indices ItemIndex+1,
                        // ItemIndex+2 and so on, then removes the list at its own index. For
                        // example, at index 2 with three tokens the indices are 3, 4 and 5.
                        int x = this.ItemIndex + 1;
                        foreach (Token t in this)
                            parent.InsertAfter(x++, t);
                        parent.RemoveChild(this.ItemIndex);
                        break;
                    case EditActions.Up:
                        parent.MoveUp(this.ItemIndex);
                        break;
                    case EditActions.Down:
                        parent.MoveDown(this.ItemIndex);
                        break;
                    case EditActions.New:
                        // The dialog's selection is kept only if it is a Token. It then gets the
                        // factory, is added to this list and is registered in the rule table. The
                        // dialog is disposed whatever the result.
                        dlgItems ditem = new dlgItems();
                        ditem.ListOwner = this;
                        ditem.Rules = rules;
                        if (ditem.ShowDialog() == DialogResult.OK) {
                            Token newobj = ditem.SelectedObject as Token;
                            if (newobj != null) {
                                newobj.Factory = this._factory;
                                this.AddChild(newobj);
                                rules.AddItem(newobj);
                            }
                        }
                        ditem.Dispose();
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Items that are not tokens are silently ignored.
        /// </summary>
        public void AddChild(IRuleItem item) {
            Token t = item as Token;
            if (t != null)
                Add(t);
        }

        public void RemoveChild(int item) {
            RemoveAt(item);
        }

        /// <summary>
        /// Non-token items are ignored, so only a Token can replace an entry.
        /// </summary>
        public void ReplaceChild(int item1, IRuleItem item2) {
            if (item2 is Token)
                this[item1] = item2 as Token;
        }

        /// <summary>
        /// Inserts at item1 itself, so the new token lands before the entry that held that index;
        /// non-tokens are ignored.
        /// </summary>
        public void InsertAfter(int item1, IRuleItem item2) {
            if (item2 is Token)
                this.Insert(item1, item2 as Token);
        }

        /// <summary>
        /// Swaps with the previous entry; index 0 is left as is.
        /// </summary>
        public void MoveUp(int item) {
            if (item > 0) {
                Token t = this[item - 1];
                this[item - 1] = this[item];
                this[item] = t;
            }
        }

        /// <summary>
        /// Swaps with the next entry; the last index is left as is.
        /// </summary>
        public void MoveDown(int item) {
            if (item < this.Count - 1) {
                Token t = this[item + 1];
                this[item + 1] = this[item];
                this[item] = t;
            }
        }

        /// <summary>
        /// Accepts only the exact Token type; the generic flag has no effect.
        /// </summary>
        public bool ValidateType(Type t, bool generic) {
            return t == typeof(Token);
        }

        #endregion
    }
}
