/*
 * Exercises the grammar editor from the outside. Grammar text is read into a RuleTable, and items
 * are edited through their own edit menus via Helpers.Act. Results are checked by item names,
 * object identity and rendering. The rendering tests draw onto a white bitmap and compare the
 * inked area with what the Measure methods report; red ink is expected exactly on the root rule
 * and on references to undefined rules. The clip field carries cut or copied items from one Act
 * call to the next within a test, so the order of calls in each test matters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using BNFUP.Controls;
using BNFUP.Exceptions;
using BNFUP.Interfaces;
using BNFUP.Rules;
using Xunit;

public class EditTests
{
    /// <summary>
    /// xUnit creates a new class instance for each fact, so each test starts with an empty
    /// clipboard. EditOptions receives it, so which actions are offered can depend on what it
    /// holds.
    /// </summary>
    readonly RuleClipboard clip = new RuleClipboard();

    /// <summary>
    /// No object factory is given; that is enough for editing and drawing, which never call Build.
    /// </summary>
    static RuleTable Read(string grammar)
    {
        return new RuleTable(new StringReader(grammar), null);
    }

    /// <summary>
    /// A token or rule shows as its Name and anything else as its type name, so nested lists and
    /// character sets appear as "RuleItemList" or "CharacterSet".
    /// </summary>
    static string[] Names(RuleItemList list)
    {
        return list.Select(i => i is Token ? ((Token)i).Name : i is RuleBase ? ((RuleBase)i).Name : i.GetType().Name).ToArray();
    }

    /// <summary>The box around what the drawing put on a white page, and whether any of it is red.</summary>
    static Rectangle Ink(Action<Graphics, Font> draw, out bool red)
    {
        // Anything drawn beyond the 500x90 page falls outside the loop below and is not counted.
        using (Bitmap page = new Bitmap(500, 90))
        using (Font font = new Font(FontFamily.GenericSansSerif, 10))
        {
            using (Graphics gr = Graphics.FromImage(page))
            {
                // The white background is what the near-white threshold below is measured against.
                // The Graphics is disposed before any pixel is read.
                gr.Clear(Color.White);
                draw(gr, font);
            }
            Rectangle box = Rectangle.Empty;
            red = false;
            for (int x = 0; x < page.Width; x++)
                for (int y = 0; y < page.Height; y++)
                {
                    Color c = page.GetPixel(x, y);
                    // A pixel is skipped only when its channel sum exceeds 720. A light grey of
                    // 240,240,240 sums to exactly 720, so it still counts as ink.
                    if (c.R + c.G + c.B > 720)
                        continue;
                    // For example, 200,40,40 sets the flag, while a dark grey of 80,80,80 is ink
                    // but not red.
                    red |= c.R > 150 && c.G < 100 && c.B < 100;
                    // The box grows one pixel at a time. A 1x1 rectangle at x = 101 has Right =
                    // 102, so the box's Right is one past the last inked column.
                    box = box.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(box, new Rectangle(x, y, 1, 1));
                }
            return box;
        }
    }

    /// <summary>
    /// Uses the same 10-point sans-serif font as Ink, so a measured size can be compared with the
    /// drawn ink.
    /// </summary>
    static SizeF Measure(Func<Graphics, Font, SizeF> measure)
    {
        using (Bitmap page = new Bitmap(1, 1))
        using (Graphics gr = Graphics.FromImage(page))
        using (Font font = new Font(FontFamily.GenericSansSerif, 10))
            return measure(gr, font);
    }

    /// <summary>
    /// Each rule, and each item in the root's sequence, must draw inside its own measure. The
    /// drawing origin is at x = 2, and two pixels of slack are allowed.
    /// </summary>
    [Fact]
    public void RulesAndItemsDrawWithinTheirMeasure()
    {
        RuleTable t = Read("<<s>> ::= 'a' <u> [ {xy} ] 'p','q' <v> ; <v> ::= 'p' | 'q' 'r' ;");
        foreach (RuleBase rule in t.Rules)
        {
            SizeF size = Measure((gr, f) => rule.MeasureRule(gr, f, f));
            bool red;
            Rectangle ink = Ink((gr, f) => rule.DrawRule(gr, 2, 2, f, f), out red);
            // With a measured width of 100, the right edge must fall in the range 52 to 104. The
            // lower bound fails when the measure is far wider than the drawing.
            Assert.InRange(ink.Right, 2 + size.Width * 0.5, 2 + size.Width + 2);
            Assert.InRange(ink.Bottom, 2, 2 + size.Height + 2);
            Assert.Equal(rule == t.Root, red);
        }
        SizeF line = Measure((gr, f) => t.Root.MeasureRule(gr, f, f));
        // Rule v has two alternatives, so its measured height is expected to be exactly twice the
        // one-line height of the root.
        Assert.Equal(2 * line.Height, Measure((gr, f) => t.GetRule("v").MeasureRule(gr, f, f)).Height);
        // t.Root[0] is the root's item sequence. Its items are enumerated as IItemDrawing so that
        // each can be measured and drawn on its own.
        foreach (IItemDrawing item in (RuleItemList)t.Root[0])
        {
            SizeF size = Measure((gr, f) => item.Measure(gr, f, f));
            bool red;
            Rectangle ink = Ink((gr, f) => item.Draw(gr, 2, 2, f, f), out red);
            Assert.InRange(ink.Right, 2 + size.Width * 0.5, 2 + size.Width + 2);
            // <u> has no definition in this grammar, so it is held as a TempRule. It is the one
            // item expected to draw in red.
            Assert.Equal(item is TempRule, red);
        }
    }

    [Fact]
    public void AlternativesMeasureAsWideAsTheyDraw()
    {
        RuleTable t = Read("<<v>> ::= 'x','y','z' '=' <w> | {0123456789} | '(' <v> ')' ; <w> ::= [ 'a' ] 'b' ;");
        SizeF size = Measure((gr, f) => t.Root.MeasureRule(gr, f, f));
        bool red;
        Rectangle ink = Ink((gr, f) => t.Root.DrawRule(gr, 2, 2, f, f), out red);
        // Here the drawn right edge may fall short of the measured width by at most 20 pixels.
        // This is a tighter check for a root with three alternatives of different widths.
        Assert.InRange(ink.Right, 2 + size.Width - 20, 2 + size.Width + 2);
    }

    [Fact]
    public void DeleteCutCopyPaste()
    {
        RuleTable t = Read("<<s>> ::= 'a' 'b' ; <r> ::= 'c' {xy} ; <v> ::= 'p' | 'q' ;");
        RuleBase s = t.Root, r = t.GetRule("r");
        RuleItemList ab = (RuleItemList)s[0], cxy = (RuleItemList)r[0];
        Token b = (Token)ab[1];
        // In every use in these tests, ItemIndex is set to the item's position in its parent just
        // before the action runs. Here b sits at index 1.
        b.ItemIndex = 1;
        // Cut removes b from ab and leaves that same instance on the clipboard.
        Helpers.Act(b, EditActions.Cut, ab, s, t, clip);
        Assert.Equal(new[] { "a" }, Names(ab));
        Assert.Same(b, clip.Data);
        // While a token is on the clipboard, the alternatives rule v offers no Paste.
        Assert.DoesNotContain(EditActions.Paste, Helpers.Menu(t.GetRule("v"), null, null, clip));
        // Paste appends to the end of the list, so b lands after 'c' and {xy}, at index 2.
        Helpers.Act(cxy, EditActions.Paste, r, null, t, clip);
        Assert.Same(b, cxy[2]);
        cxy.ItemIndex = 0;
        // Copy places cxy itself on the clipboard. The paste that follows makes s[1] that very
        // list object.
        Helpers.Act(cxy, EditActions.Copy, r, null, t, clip);
        Helpers.Act(s, EditActions.Paste, null, null, t, clip);
        Assert.Same(cxy, s[1]);
        CharacterSet xy = (CharacterSet)cxy[1];
        xy.ItemIndex = 1;
        // Delete drops {xy} from the sequence, but the table still resolves "chset:xy" to the same
        // object.
        Helpers.Act(xy, EditActions.Delete, cxy, r, t, clip);
        Assert.Equal(new[] { "c", "b" }, Names(cxy));
        Assert.Same(xy, t.GetItem("chset:xy"));
    }

    [Fact]
    public void EnlistExtractFree()
    {
        RuleTable t = Read("<<s>> ::= 'a' [ 'b' 'c' ] ;");
        RuleBase s = t.Root;
        RuleItemList seq = (RuleItemList)s[0];
        RuleItemList optional = (RuleItemList)seq[1];
        optional.ItemIndex = 1;
        // Free dissolves the optional bracket and splices b and c into seq where the bracket
        // stood.
        Helpers.Act(optional, EditActions.Free, seq, s, t, clip);
        Assert.Equal(new[] { "a", "b", "c" }, Names(seq));
        Token a = (Token)seq[0];
        a.ItemIndex = 0;
        // With a placed directly in seq and no grandparent given, Extract is not offered.
        Assert.DoesNotContain(EditActions.Extract, Helpers.Menu(a, seq, null, clip));
        // Enlist wraps a in a new RuleItemList, which takes a's place at seq[0].
        Helpers.Act(a, EditActions.Enlist, seq, s, t, clip);
        RuleItemList inner = Assert.IsType<RuleItemList>(seq[0]);
        Assert.Same(a, inner.Single());
        inner.ItemIndex = 0;
        // Extract moves a out of inner and places it just before inner. Inner stays behind, empty,
        // as the expected names a, RuleItemList, b, c show.
        Helpers.Act(a, EditActions.Extract, inner, seq, t, clip);
        Assert.Equal(new[] { "a", "RuleItemList", "b", "c" }, Names(seq));
        Assert.Empty(inner);
    }

    [Fact]
    public void UpDown()
    {
        RuleTable t = Read("<<s>> ::= 'a' 'b' 'c' ;");
        RuleItemList seq = (RuleItemList)t.Root[0];
        Token a = (Token)seq[0], b = (Token)seq[1], c = (Token)seq[2];
        b.ItemIndex = 1;
        // Up swaps b with the item before it, giving b, a, c.
        Helpers.Act(b, EditActions.Up, seq, t.Root, t, clip);
        Assert.Equal(new[] { "b", "a", "c" }, Names(seq));
        c.ItemIndex = 2;
        // c is last, so the final order b, c, a comes out only if Down on the last item changes
        // nothing. The next Down on a, at index 1, then swaps it with c.
        Helpers.Act(c, EditActions.Down, seq, t.Root, t, clip);
        a.ItemIndex = 1;
        Helpers.Act(a, EditActions.Down, seq, t.Root, t, clip);
        Assert.Equal(new[] { "b", "c", "a" }, Names(seq));
    }

    [Fact]
    public void AlternativesAndSimplifyKeepRootAndSelfReferences()
    {
        // This is the Sum grammar plus a constant rule c, with a compilable type for each rule.
        RuleTable t = Helpers.Table(Helpers.Sum + " <c> ::= '_pi' ;", "s=expression", "n=number", "op=operator", "c=constant");
        RuleBase s = t.Root;
        Assert.DoesNotContain(EditActions.Simplify, Helpers.Menu(s, null, null, clip));
        // Alternatives replaces s with an AlternativeRules of the same name. Its single
        // alternative, s1, holds the old body. The result must stay the root and keep the
        // recursion working, which the value of 1+2+3 confirms.
        Assert.True(Helpers.Act(s, EditActions.Alternatives, null, null, t, clip));
        AlternativeRules alternatives = Assert.IsType<AlternativeRules>(t.GetRule("s"));
        Assert.Same(alternatives, t.Root);
        Assert.Equal("s1", Assert.Single(alternatives.Cast<RuleBase>()).Name);
        Assert.Equal(6, Helpers.Value(t, "1+2+3"));

        // Simplify brings back the original RuleChain object as both s and the root, with its
        // compilable type still set.
        Assert.True(Helpers.Act(alternatives, EditActions.Simplify, null, null, t, clip));
        Assert.Same(s, t.GetRule("s"));
        Assert.Same(s, t.Root);
        Assert.Equal("expression", s.CompilableType);
        // s[0] is the sequence <n> [ <op> <s> ]. Its [1] is the optional bracket, and the
        // bracket's [1] is the recursive reference, which must point back at s itself.
        Assert.Same(s, ((RuleItemList)((RuleItemList)s[0])[1])[1]);
        Assert.Equal(3, Helpers.Value(t, "1+2"));

        Helpers.Act(s, EditActions.Alternatives, null, null, t, clip);
        // A second alternative, s2, holds only rule c. It gets the table's factory and is linked
        // into the table after being added. In 1+_pi, the <s> after '+' can then match _pi through
        // s2.
        RuleChain constant = new RuleChain("s2") { t.GetRule("c") };
        constant.Factory = t.Factory;
        t.GetRule("s").AddChild(constant);
        t.LinkItem(constant);
        Assert.Equal(1 + Math.PI, Helpers.Value(t, "1+_pi"));
    }

    [Fact]
    public void NewInsertsWhatTheDialogGives()
    {
        RuleTable t = Read("<<s>> ::= 'a' 'b' ; <r> ::= {xy} ;");
        RuleItemList seq = (RuleItemList)t.Root[0];
        // The New action opens the item dialog modally and blocks. A WinForms timer, which ticks
        // inside the modal loop, finds the open dlgItems, selects rule r and presses the accept
        // button.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            dlgItems dlg = Application.OpenForms.OfType<dlgItems>().FirstOrDefault();
            // Ticks that come before the dialog appears do nothing and wait for the next tick.
            if (dlg == null)
                return;
            // The timer is stopped first, so the dialog is answered only once.
            timer.Stop();
            ListBox list = dlg.Controls.OfType<ListBox>().Single();
            list.SelectedItem = list.Items.Cast<RuleItemSelector>().Single(i => i.Item == t.GetRule("r"));
            dlg.AcceptButton.PerformClick();
        };
        timer.Start();
        Helpers.Act(seq, EditActions.New, t.Root, null, t, clip);
        // The chosen rule is appended after a and b.
        Assert.Equal(new[] { "a", "b", "r" }, Names(seq));
    }

    [Fact]
    public void TableEdits()
    {
        RuleTable t = Read("<<s>> ::= 'a' <u> {pq} ; <u> ::= {xy} ;");
        RuleChain w = new RuleChain("w") { new Token("w") };
        t.AddRule(w);
        Assert.Same(w, t.GetRule("w"));
        // Setting Root on w moves the root away from s.
        w.Root = true;
        Assert.Same(w, t.Root);
        Assert.False(t.GetRule("s").Root);
        Assert.Throws<DuplicateRuleNameException>(() => t.AddRule(new RuleChain("w")));
        // Removing u also removes its use inside s, leaving the token a and the character set.
        t.RemoveRule(t.GetRule("u"));
        Assert.Null(t.GetRule("u"));
        Assert.Equal(new[] { "a", "CharacterSet" }, Names((RuleItemList)t.GetRule("s")[0]));

        Token z = new Token("z");
        t.AddItem(z);
        Assert.Same(z, t.GetItem("token:z"));
        // Given an equal new token, RestoreItem returns the one already registered under token:z.
        Assert.Same(z, t.RestoreItem(new Token("z")));
        // Renaming z to "a" would collide with the existing token:a. The setter throws, and z
        // keeps its name.
        Exception inUse = Assert.Throws<Exception>(() => z.Name = "a");
        Assert.Equal("El valor [token:a] ya está siendo usado.", inUse.Message);
        Assert.Equal("z", z.Name);
        // Changing a character set's content to one already registered also throws.
        Assert.Throws<Exception>(() => ((CharacterSet)t.GetItem("chset:pq")).ChSet = "xy");
        t.RemoveItem(z);
        Assert.Null(t.GetItem("token:z"));
    }

    [Fact]
    public void DialogListsWhatFitsTheOwner()
    {
        RuleTable t = Read("<<s>> ::= 'a' {xy} ; <v> ::= 'p' | 'q' ;");
        using (dlgItems dlg = new dlgItems())
        {
            Assert.Equal("Añadir elemento a la regla", dlg.Text);
            ListBox list = dlg.Controls.OfType<ListBox>().Single();
            // ListOwner is set before Rules, and the list is expected to be filled once Rules is
            // assigned. The pair is assigned again below for each new owner.
            dlg.ListOwner = (RuleItemList)t.Root[0];
            dlg.Rules = t;
            IRuleItem[] listed = list.Items.Cast<RuleItemSelector>().Select(i => i.Item).ToArray();
            // Besides the table's simple items and rules, the list offers one new item of each of
            // four kinds.
            Assert.Equal(new[] { "CharacterSet", "RuleItemList", "Token", "TokenList" },
                listed.Where(i => !t.SimpleItems.Contains(i) && !t.Rules.Contains(i)).Select(i => i.GetType().Name).OrderBy(n => n));
            // The four simple items are the tokens a, p and q and the set {xy}. The two rules are
            // s and v.
            Assert.Equal(4, listed.Count(i => t.SimpleItems.Contains(i)));
            Assert.Equal(2, listed.OfType<RuleBase>().Count(r => t.Rules.Contains(r)));
            // InsertTop 2 comes back as the InsertPos of the chosen item.
            dlg.InsertTop = 2;
            list.SelectedItem = list.Items.Cast<RuleItemSelector>().First(i => i.Item == t.GetItem("token:q"));
            Assert.Same(t.GetItem("token:q"), dlg.SelectedObject);
            Assert.Equal(2, dlg.InsertPos);

            // With a TokenList as owner, all four entries are tokens.
            dlg.ListOwner = new TokenList();
            dlg.Rules = t;
            Assert.True(list.Items.Cast<RuleItemSelector>().All(i => i.Item is Token));
            Assert.Equal(4, list.Items.Count);
            // With an alternatives rule as owner, the single entry is a new RuleChain.
            dlg.ListOwner = (AlternativeRules)t.GetRule("v");
            dlg.Rules = t;
            Assert.IsType<RuleChain>(list.Items.Cast<RuleItemSelector>().Single().Item);
        }
    }

    [Fact]
    public void UndefinedRuleReference()
    {
        RuleTable t = Helpers.Table("<<s>> ::= <n> <u> ; <n> ::= {0123456789} ;", "s=expression", "n=number");
        RuleItemList seq = (RuleItemList)t.Root[0];
        // <u> is undefined, so a TempRule placeholder stands in the sequence.
        TempRule u = Assert.IsType<TempRule>(seq[1]);
        // Build fails and reports the missing rule's name.
        Assert.Equal("u", Assert.Throws<RuleUndefinedException>(() => t.Build(new StringReader("1"))).Name);
        Assert.Contains(EditActions.Copy, Helpers.Menu(seq, t.Root, null, clip));
        Assert.Contains(EditActions.Copy, Helpers.Menu(u, seq, t.Root, clip));
        // With a placeholder as owner, the dialog lists nothing.
        using (dlgItems dlg = new dlgItems { ListOwner = u })
        {
            dlg.Rules = t;
            Assert.Empty(dlg.Controls.OfType<ListBox>().Single().Items);
        }
        // A BinaryFormatter round trip keeps the placeholder and its name.
        MemoryStream saved = new MemoryStream();
        new BinaryFormatter().Serialize(saved, t);
        RuleTable loaded = RuleTable.FromStream(new MemoryStream(saved.ToArray()));
        Assert.Equal("u", Assert.IsType<TempRule>(((RuleItemList)loaded.Root[0])[1]).Name);
    }
}
