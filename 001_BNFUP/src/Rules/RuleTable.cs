/*
 * Reads a BNF-style grammar into a table of rules, tokens and character sets, links each item's
 * events to the table, and later uses the table to parse input into objects made by a factory. The
 * grammar constructor parses rules one by one, marks the rule written as <<name>> as root, then
 * offers every rule to every other so that references parsed before their definition can be
 * resolved. Build walks the input from the root rule. As items raise create, complete and discard
 * events, the table keeps a stack of objects under construction and adds each finished child to
 * its parent. A table loaded from binary form has no factory, since that field is not saved, so
 * Factory must be set before Build.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using BNFUP.Exceptions;
using BNFUP.Interfaces;

namespace BNFUP.Rules
{
    [Serializable]
    public class RuleTable
    {
        /// <summary>
        /// Name captured from the single &lt;&lt;name&gt;&gt; rule while parsing the grammar; a
        /// second one raises DuplicatedRootRuleException.
        /// </summary>
        private string _rootname;
        private List<RuleBase> _rules = new List<RuleBase>();
        /// <summary>
        /// Tokens and character sets parsed from the grammar, looked up by ID in GetItem and
        /// RestoreItem.
        /// </summary>
        private SimpleRuleItemList _items = new SimpleRuleItemList();
        /// <summary>
        /// Set only through RootChanged, which LinkItem hooks to each rule added to _rules.
        /// </summary>
        private RuleBase _root = null;
        private bool _caseSensitive = false;
        [NonSerialized]
        private ICompilableObjectFactory _factory = null;
        /// <summary>
        /// Object being built right now; its unfinished parents wait on _stack. Both are reset by
        /// each Build call.
        /// </summary>
        [NonSerialized]
        private CompilerObject _current = null;
        [NonSerialized]
        private Stack<CompilerObject> _stack = null;

        public event CompilerEventHandler OnCompilationFeedback = null;

        public RuleTable() { }

        public RuleTable(ICompilableObjectFactory factory)
        {
            _factory = factory;
        }

        public RuleTable(TextReader rdr, ICompilableObjectFactory factory)
        {
            _factory = factory;
            // _caseSensitive still holds its initial false here, so the grammar text itself is
            // always read case-insensitively.
            Parser par = new Parser(rdr) { CaseSensitive = _caseSensitive };

            RRules(par);

            if (!string.IsNullOrEmpty(_rootname))
            {
                // Setting Root is expected to raise OnRootChanged, which fills _root. If the name
                // matches no rule, _root stays null and the check below throws.
                RuleBase root = GetRule(_rootname);
                if (root != null)
                    root.Root = true;
            }

            if (_root == null)
                throw new RootRuleNotDefinedException();

            // Every rule is offered every other rule by name, n×n calls in all. This lets a
            // reference stored as a TempRule, made when a rule was used before its definition, be
            // matched to the real rule.
            foreach (RuleBase r1 in _rules)
                foreach (RuleBase r2 in _rules)
                    r1.UpdateRule(r2.Name,r2, "");

            // _factory is already set, but the setter also pushes the factory into each parsed
            // rule.
            Factory = factory;
        }

        public static RuleTable FromFile(string bnffile)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(bnffile, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryFormatter binform = new BinaryFormatter { Binder = new SavedTableBinder() };
                // The binder below limits which types the saved data may name. The factory is not
                // restored, so the caller must set Factory before Build.
                return (RuleTable)binform.Deserialize(stream);
            }
            finally
            {
                if (stream != null) 
                    stream.Close();
            }
        }

        public static RuleTable FromStream(Stream bnffile)
        {
            try
            {
                BinaryFormatter binform = new BinaryFormatter { Binder = new SavedTableBinder() };
                return (RuleTable)binform.Deserialize(bnffile);
            }
            finally
            {
              // The caller's stream is closed here whether or not loading succeeds.
              bnffile.Close();
            }
        }

        /// <summary>
        /// Lets a saved table bring back only what a table holds: this library's types, lists of
        /// them and the delegates of their events. Any other type stops the load.
        /// </summary>
        private sealed class SavedTableBinder : SerializationBinder
        {
            private static readonly string[] _delegateParts = { "System.DelegateSerializationHolder",
                "System.DelegateSerializationHolder+DelegateEntry", "System.Reflection.MemberInfoSerializationHolder" };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Assembly own = typeof(RuleTable).Assembly;
                string name = new AssemblyName(assemblyName).Name;
                // Only names from this library's assembly or mscorlib are resolved at all; any
                // other assembly gives null and is rejected.
                Type type = (name == own.GetName().Name || name == "mscorlib") ? Type.GetType(typeName + ", " + assemblyName) : null;
                // Accepts types of this assembly, List<T> whose T belongs to it, and the listed
                // delegate-holder types. For example, List<RuleBase> passes, while List<string> is
                // resolved but fails every test and throws.
                if (type != null && (type.Assembly == own
                    || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments()[0].Assembly == own)
                    || Array.IndexOf(_delegateParts, type.FullName) >= 0))
                    return type;
                throw new SerializationException(typeName);
            }
        }

        public bool CaseSensitive { get { return _caseSensitive; } set { _caseSensitive = value; } }

        /// <summary>
        /// True while any handler is attached. Setting true has no effect; setting false detaches
        /// every handler.
        /// </summary>
        public bool DebugMode { get { return OnCompilationFeedback != null; } set { if (!value) OnCompilationFeedback = null; } }

        public ICompilableObjectFactory Factory
        {
            get { return _factory; }
            set
            {
                _factory = value;
                foreach (RuleBase r in _rules)
                    r.Factory = value;
            }
        }

        public RuleBase Root { get { return _root; } }

        public IEnumerable<Type> ItemTypes
        {
            get
            {
                // Lists every concrete type in this assembly that implements IRuleItem, except the
                // TempRule placeholder.
                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                foreach (Type t in types)
                    if (!t.IsAbstract && t.GetInterface("IRuleItem") != null && t != typeof(TempRule))
                        yield return t;
            }
        }

        public IEnumerable<IRuleItem> SimpleItems
        {
            get
            {
                foreach (IRuleItem item in _items)
                    yield return item;
            }
        }

        public IEnumerable<RuleBase> Rules
        {
            get
            {
                foreach (RuleBase rule in _rules)
                    yield return rule;
            }
        }

        public void AddRule(RuleBase rule)
        {
            AddRule(rule, _rules);
        }

        public void RefreshRule(RuleBase newrule, RuleBase oldrule)
        {
            RefreshRule(newrule, oldrule, _rules);
        }

        public void AddItem(IRuleItem item)
        {
            // An item already held is neither relinked nor added twice.
            if (!_items.Contains(item))
            {
                LinkItem(item);
                _items.Add(item);
            }
        }

        public void RemoveRule(RuleBase rule)
        {
            if (_rules.Contains(rule))
            {
                // The stored instance is fetched because Contains matches by equality, so it may
                // differ from the argument. That stored instance is the one other rules are told
                // to delete.
                RuleBase rule1 = _rules[_rules.IndexOf(rule)];
                _rules.RemoveAt(_rules.IndexOf(rule));
                foreach (RuleBase r in _rules)
                    r.DeleteRule(rule1, "");
            }
        }

        public void RemoveItem(ItemBase item)
        {
            // Removes only the first entry that is the same instance; an equal but distinct item
            // is kept.
            for (int i = 0; i < _items.Count; i++)
                if (_items[i] == item)
                {
                    _items.RemoveAt(i);
                    return;
                }
        }

        public RuleBase GetRule(string name)
        {
            foreach (RuleBase r in _rules)
                if (r.Name == name) return r;
            return null;
        }

        public IRuleItem GetItem(string name)
        {
            return _items.GetByName(name);
        }

        public void LinkItem(IRuleItem item)
        {
            // Completed guards against linking twice, which would attach every handler again. It
            // is set before the children are visited, so a list reached a second time is skipped.
            if (!item.Completed)
            {
                RuleBase rule = item as RuleBase;
                if (rule != null)
                {
                    // Only rules already in the table report root changes, which is why AddRule
                    // adds before linking.
                    if (_rules.Contains(rule)) 
                        rule.OnRootChanged += new RootChangedHandler(RootChanged);
                }
                if (item is ICompilableObjectGenerator)
                {
                    ((ICompilableObjectGenerator)item).OnCreateObject += new ObjectCreatedHandler(ObjectCreated);
                    ((ICompilableObjectGenerator)item).OnDiscardObject += new ObjectCreatedHandler(DiscardObject);
                    ((ICompilableObjectGenerator)item).OnCompleteObject += new ObjectCreatedHandler(ObjectCompleted);
                }
                if (item is ItemBase)
                    (item as ItemBase).OnIdChanged += new IdChangedEventHandler(ValidateItemBase);

                item.Completed = true;
                if (item is RuleItemList)
                    foreach (IRuleItem child in (item as RuleItemList))
                        LinkItem(child);
            }
        }

        /// <summary>
        /// Maps an item back onto the table's own instances. Rules are matched by name, lists are
        /// rebuilt child by child, and simple items and list tokens are matched by ID. The type
        /// tests run in this order, so an item matching several types takes the first branch. A
        /// rule unknown by name keeps itself, with its children restored.
        /// </summary>
        public IRuleItem RestoreItem(IRuleItem item)
        {
            if (item is RuleBase)
            {
                RuleBase r = GetRule((item as RuleBase).Name);
                if (r != null)
                    return r;
                else
                {
                    r = item as RuleBase;
                    for (int i = 0; i < r.Count; i++)
                        r[i] = RestoreItem(r[i]);
                    return r;
                }
            }
            else
            {
                if (item is RuleItemList)
                {
                    RuleItemList rl = item as RuleItemList;
                    for (int i = 0; i < rl.Count; i++)
                        rl[i] = RestoreItem(rl[i]);
                    return rl;
                }
                else
                {
                    if (item is ItemBase)
                        return GetItem((item as ItemBase).ID);
                    else
                    {
                        if (item is TokenList)
                        {
                            TokenList tl = item as TokenList;
                            for (int i = 0; i < tl.Count; i++)
                                tl[i] = GetItem(tl[i].ID) as Token;
                            return tl;
                        }
                        else
                        {
                            return item;
                        }
                    }
                }
            }
        }

        public ICompilableObject Build(TextReader rdr)
        {
            if (_factory == null)
                throw new ObjectFactoryNotDefinedException();

            if (_root == null)
                throw new RootRuleNotDefinedException();

            if (string.IsNullOrEmpty(_root.CompilableType))
                throw new RootObjectNotDefinedException();

            _current = null;
            // The stack must exist before parsing starts, because the first ObjectCreated may
            // already push onto it.
            _stack = new Stack<CompilerObject>();

            _factory.Init();
            Parser par = new Parser(rdr) { CaseSensitive = _caseSensitive };

            _root.Build(par);

            // The root rule may stop before the end of the input. Anything but trailing whitespace
            // after it is a syntax error.
            par.SkipWhitespaces();
            if (!par.EOF)
                par.ThrowSyntaxException();

            return _factory.Object.Simplify();
        }

        private void RootChanged(RuleBase newroot)
        {
            // _root is cleared before the old root's flag is reset. Any nested RootChanged call
            // for the old root then meets neither condition, and _root is set to the new root
            // afterwards.
            if (newroot.Root && newroot != _root)
            {
                if (_root != null)
                {
                    RuleBase oldroot = _root;
                    _root = null;
                    oldroot.Root = false;
                }
                _root = newroot;
            }
            else
            {
                if (!newroot.Root && newroot == _root)
                    _root = null;
            }
        }

        private void ObjectCreated(ICompilableObjectGenerator owner)
        {
            // Entering a nested object parks the enclosing one, so the stack depth follows the
            // nesting of objects in the input.
            if (_current != null)
                _stack.Push(_current);

            _current = new CompilerObject(owner, owner.Object);
            if (OnCompilationFeedback != null) 
                OnCompilationFeedback("ObjectCreated: " + _current.Object);
        }

        private void ObjectCompleted(ICompilableObjectGenerator owner)
        {
            if (owner is IRuleItem)
                _current.Object.Text = (owner as IRuleItem).GetText();

            // With an empty stack the finished object is the outermost one; it stays as _current
            // and is not added anywhere.
            if (_stack.Count > 0)
                try
                {
                    _current = _stack.Pop();
                    // The finished child is simplified before being offered to its parent, and a
                    // parent that refuses it raises RejectedObjectException.
                    ICompilableObject obj = owner.Object.Simplify();
                    if (!_current.Object.AddItem(obj))
                        throw new RejectedObjectException(_current.Object.Text, obj.Text);

                    // The parent's generator is told its object changed after each child is added.
                    _current.Owner.UpdateObject(_current.Object);
                    if (OnCompilationFeedback != null)
                    {
                        OnCompilationFeedback("ObjectCompleted: " + obj);
                        OnCompilationFeedback("AddedTo: " + _current.Object);
                    }
                }
                catch (Exception e)
                {
                    if (OnCompilationFeedback != null) 
                        OnCompilationFeedback("Exception: " + e.Message);
                    throw;
                }
        }

        private void DiscardObject(ICompilableObjectGenerator owner)
        {
            if (OnCompilationFeedback != null) 
                OnCompilationFeedback("DiscardObject: " + _current?.Object);

            // Only a discard from the generator of the current object unwinds the stack; a discard
            // from any other owner is logged and ignored.
            if (_current != null && _current.Owner == owner)
                if (_stack.Count > 0) 
                    _current = _stack.Pop();
                else 
                    _current = null;
        }

        private void ValidateItemBase(string id)
        {
            // Hooked to OnIdChanged, this refuses a new ID that already belongs to an item in the
            // table.
            if (GetItem(id) != null)
                throw new Exception(string.Format(Properties.Resources.ERR_VALUEINUSE, id));
        }

        private void AddRule(RuleBase rule, List<RuleBase> rules)
        {
            if (rules.Contains(rule))
            {
                // An equal entry that is a different instance counts as a second rule with the
                // same name. The same instance again is silently accepted.
                if (rules[rules.IndexOf(rule)] != rule) 
                    throw new DuplicateRuleNameException(rule.Name);
            }
            else
            {
                rules.Add(rule);
                LinkItem(rule);
            }
        }

        private void RefreshRule(RuleBase newrule, RuleBase oldrule, List<RuleBase> rules)
        {
            // Replaces the stored entry that equals newrule but is another instance, then relinks
            // it. Completed is reset first so that LinkItem does not skip it. Every rule, the old
            // one included, is then told to swap references from old to new.
            if (rules.Contains(newrule))
                if (rules[rules.IndexOf(newrule)] != newrule)
                {
                    rules[rules.IndexOf(newrule)] = newrule;
                    newrule.Completed = false;
                    LinkItem(newrule);
                    foreach (RuleBase r in _rules)
                        r.ChangeRule(oldrule, newrule, "");
                    oldrule.ChangeRule(oldrule, newrule, "");
                }
        }

        private string Identifier(Parser par)
        {
            // An identifier is one letter followed by any letters or digits; for example, expr2 is
            // read as e, then x, p, r, 2.
            string name = par.GetNext("^[a-zA-Z]");
            while (par.TryRegex("^[a-zA-Z0-9]"))
                name += par.GetNext("^[a-zA-Z0-9]");
            return name;
        }

        private string RName(Parser par)
        {
            if (par.TryParse("<<"))
            {
                if (string.IsNullOrEmpty(_rootname))
                {
                    par.Parse("<<");
                    _rootname = Identifier(par);
                    par.Parse(">>");
                    return _rootname;
                }
                else
                    throw new DuplicatedRootRuleException();
            }
            else
                return RId(par);
        }

        private string RId(Parser par)
        {
            par.Parse("<");
            string str = Identifier(par);
            par.Parse(">");
            return str;
        }

        private void RRules(Parser par)
        {
            Rule(par);
            while (!par.EOF)
                Rule(par);
        }

        private void Rule(Parser par)
        {
            // Each grammar line has the form <name> ::= definition ;, or <<name>> for the root.
            string name = RName(par);
            par.Parse("::=");
            RuleBase r = DefRule(par, name);
            par.Parse(";");
            AddRule(r);
        }

        private RuleBase DefRule(Parser par, string name)
        {
            RuleBase r = DefRuleCh(par, name);
            if (par.TryParse("|"))
            {
                par.Parse("|");
                AlternativeRules sr = new AlternativeRules(name);
                // Names follow the list count, so the alternatives of expr become expr1, expr2 and
                // so on, and the whole group keeps the plain name expr.
                r.Name = name + (sr.Count + 1).ToString();
                sr.Add(r);
                r = sr;

                r.Add(DefRuleCh(par, name + (sr.Count + 1).ToString()));
                while (!par.EOF && par.TryParse("|"))
                {
                    par.Parse("|");
                    r.Add(DefRuleCh(par, name + (sr.Count + 1).ToString()));
                }
            }
            return r;
        }

        private RuleBase DefRuleCh(Parser par, string name)
        {
            IRuleItem i = Item(par);
            RuleChain cr = new RuleChain(name);
            cr.Add(i);
            return cr;
        }

        private IRuleItem Item(Parser par)
        {
            IRuleItem ri = null;

            if (par.TryParse("["))
            {
                par.Parse("[");
                ri = Item(par);
                // A bare rule or simple item is wrapped in a list before being marked optional.
                // Rules and tokens are shared instances, so setting Optional on them would change
                // every other place they appear.
                if (ri is RuleBase || ri is ItemBase)
                {
                    RuleItemList ril = new RuleItemList();
                    ril.Add(ri);
                    ri = ril;
                }
                ri.Optional = true;
                par.Parse("]");
            }
            else
            {
                if (par.TryParse("'"))
                    ri = Token(par);
                else
                {
                    if (par.TryParse("{"))
                        ri = CharSet(par);
                    else
                    {
                        string name = RId(par);
                        if (GetRule(name) != null) ri = GetRule(name);
                        else ri = new TempRule(name);
                    }
                }
            }
            // Another item start means a sequence. The recursive Item call parses the rest of the
            // sequence and returns it as a list, which is flattened in when its Optional flag
            // matches. For 'a' 'b' 'c', the inner call returns [b, c] and the outer list becomes
            // [a, b, c].
            if (par.TryParse("'") || par.TryParse("{") || par.TryParse("<") || par.TryParse("["))
            {
                RuleItemList list = new RuleItemList();
                LinkItem(ri);
                list.Add(ri);
                ri = list;
                while (par.TryParse("'") || par.TryParse("{") || par.TryParse("<") || par.TryParse("["))
                {
                    IRuleItem ri2 = Item(par);
                    if (ri2 is RuleItemList && ri2.Optional == ri.Optional)
                        foreach(IRuleItem ri3 in ri2.Childs) list.Add(ri3);
                    else
                        list.Add(ri2);
                }
            }
            LinkItem(ri);
            return ri;
        }

        private string TokenId(Parser par)
        {
            string str = "";
            par.Parse("'");
            // An escaped \' becomes a literal quote in the token name. Anything else up to the
            // closing quote is taken one character at a time, so 'ab' gives ab.
            if (par.TryParse("\\'"))
            {
                par.Parse("\\'");
                str += "\'";
            }
            else
            {
                if (!par.TryParse("'")) 
                    str += par.GetNext(".");
            }

            str += RToken(par);
            par.Parse("'");
            return str;
        }

        private string RToken(Parser par)
        {
            string str = "";
            while (!par.TryParse("'"))
            {
                if (par.TryParse("\\'"))
                {
                    par.Parse("\\'");
                    str += "\'";
                }
                else
                {
                    if (!par.TryParse("'")) str += par.GetNext(".");
                }
            }
            return str;
        }

        private IRuleItem Token(Parser par)
        {
            // A comma after a token starts a TokenList, so 'x','y' makes a list of two tokens.
            string name = TokenId(par);
            Token token = _items.AddNewToken(new Token(name));
            if (par.TryParse(","))
            {
                TokenList tl = new TokenList();
                LinkItem(token);
                tl.Add(token);
                while (par.TryParse(","))
                {
                    par.Parse(",");
                    name = TokenId(par);
                    token = _items.AddNewToken(new Token(name));
                    LinkItem(token);
                    tl.Add(token);
                }
                return tl;
            }
            else 
                return token;
        }

        private IRuleItem CharSet(Parser par)
        {
            string str = "";
            par.Parse("{");
            // Character sets follow the same scheme with braces: \} stands for a literal }, and
            // {abc} gives the set text abc.
            if (par.TryParse("\\}"))
            {
                par.Parse("\\}");
                str += "}";
            }
            else
            {
                if (!par.TryParse("}")) str += par.GetNext(".");
            }

            str += CharList(par);
            par.Parse("}");

            // The returned set is the one the item list gives back, which is the instance used in
            // the rule.
            return _items.AddNewCharacterSet(new CharacterSet(str));
        }

        private string CharList(Parser par)
        {
            string str = "";
            while (!par.TryParse("}"))
            {
                if (par.TryParse("\\}"))
                {
                    par.Parse("\\}");
                    str += "}";
                }
                else
                {
                    if (!par.TryParse("}")) str += par.GetNext(".");
                }
            }
            return str;
        }
    }
}
