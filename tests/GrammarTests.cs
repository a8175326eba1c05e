/*
 * Covers RuleTable from grammar text to compiled objects. This includes how text becomes rules,
 * tokens, character sets, token lists and optional brackets, which exceptions and messages parsing
 * and Build raise, the compilation trace, binary save and load, case sensitivity, and resource
 * texts for the property grid. Build needs a factory and compilable types on the rules it uses;
 * most tests get both from Helpers.Table with the Sum grammar and its types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BNFUP.Exceptions;
using BNFUP.Rules;
using GridFormulas;
using Xunit;

public class GrammarTests
{
    [Fact]
    public void GrammarTextBecomesRules()
    {
        // <<s>> marks the root. Each quoted token, {set}, <rule> and [ bracket ] becomes one item
        // of a sequence, and | splits value into alternatives.
        RuleTable t = new RuleTable(new StringReader(
            "<<s>> ::= 'let' <name> [ '=' <value> ] ;\n<name> ::= {abc} ;\n<value> ::= 'x','y' | {0123456789} ;"), null);
        RuleChain s = Assert.IsType<RuleChain>(t.Root);
        Assert.Equal("s", s.Name);
        RuleItemList seq = Assert.IsType<RuleItemList>(s[0]);
        Assert.Same(t.GetItem("token:let"), seq[0]);
        Assert.Same(t.GetRule("name"), seq[1]);
        RuleItemList optional = Assert.IsType<RuleItemList>(seq[2]);
        Assert.True(optional.Optional);
        // optional[0] is the '=' token, so the reference to value sits at index 1.
        Assert.Same(t.GetRule("value"), optional[1]);
        Assert.Same(t.GetItem("chset:abc"), t.GetRule("name")[0]);
        AlternativeRules value = Assert.IsType<AlternativeRules>(t.GetRule("value"));
        // The alternatives are named by appending 1, 2 and so on to the rule's name.
        Assert.Equal(new[] { "value1", "value2" }, value.Cast<RuleBase>().Select(r => r.Name));
        // Tokens joined by commas, as in 'x','y', form a single TokenList.
        TokenList xy = Assert.IsType<TokenList>(((RuleBase)value[0])[0]);
        Assert.Equal(new[] { "x", "y" }, xy.Select(k => k.Name));
        Assert.Same(t.GetItem("chset:0123456789"), ((RuleBase)value[1])[0]);
    }

    [Fact]
    public void GrammarTextErrors()
    {
        // Input holding only whitespace ends before any rule is found.
        Assert.Throws<EndOfCodeException>(() => new RuleTable(new StringReader(" \n "), null));
        Assert.Throws<DuplicatedRootRuleException>(() => new RuleTable(new StringReader("<<a>> ::= 'x' ; <<b>> ::= 'y' ;"), null));
        Assert.Throws<RootRuleNotDefinedException>(() => new RuleTable(new StringReader("<a> ::= 'x' ;"), null));
        // The input has no "::=", so the Token value names the text the parser was looking for.
        // The exact message text is asserted as well.
        InvalidTokenException e = Assert.Throws<InvalidTokenException>(() => new RuleTable(new StringReader("<<a>> 'x' ;"), null));
        Assert.Equal("::=", e.Token);
        Assert.Equal("No se ha comprobado el nombre del token ", e.Message);
    }

    [Fact]
    public void BuildGivesTheObjectTree()
    {
        RuleTable t = Helpers.Table(Helpers.Sum, Helpers.SumTypes);
        Formula f = Assert.IsType<Formula>(t.Build(new StringReader("1 + 2 - 4")));
        Assert.Equal(-1, f.Value);
        // Spaces in the input do not appear in AsString.
        Assert.Equal("1+2-4", f.AsString);
        // Here op is a character set {+-*} instead of tokens, and the test expects both 5-1 and
        // 2*3 to compute.
        RuleTable dash = Helpers.Table("<<s>> ::= <n> [ <op> <s> ] ; <n> ::= {0123456789} ; <op> ::= {+-*} ;", Helpers.SumTypes);
        Assert.Equal(4, Helpers.Value(dash, "5-1"));
        Assert.Equal(6, Helpers.Value(dash, "2*3"));
    }

    [Fact]
    public void BuildErrors()
    {
        ObjectFactoryNotDefinedException nofactory = Assert.Throws<ObjectFactoryNotDefinedException>(
            () => new RuleTable(new StringReader(Helpers.Sum), null).Build(new StringReader("1")));
        Assert.Equal("No se ha especificado ninguna factoría para los objetos de compilación.", nofactory.Message);
        // Without types, no rule has a compilable type, and Build reports that the root object is
        // missing.
        Assert.Throws<RootObjectNotDefinedException>(() => Helpers.Table(Helpers.Sum).Build(new StringReader("1")));
        // A stray x after a complete formula is a syntax error.
        Assert.Throws<CodeSyntaxErrorException>(() => Helpers.Table(Helpers.Sum, Helpers.SumTypes).Build(new StringReader("1+2 x")));
        RuleTable alternatives = Helpers.Table("<<v>> ::= <n> | '(' <v> ')' ; <n> ::= {0123456789} ;", "v=expression", "n=number");
        Assert.Throws<NoMatchingRuleException>(() => alternatives.Build(new StringReader("x")));
        // Rule n is given the type "digits", which FormulaFactory does not know.
        Assert.Throws<UnknownObjectKeyException>(() => Helpers.Table(Helpers.Sum, "s=expression", "n=digits").Build(new StringReader("1")));
        RuleTable cell = Helpers.Table("<<c>> ::= '[' <op> ']' ; <op> ::= '+' ;", "c=cell", "op=operator");
        // The cell object refuses an operator as its content, and this is raised as
        // RejectedObjectException.
        Assert.Throws<RejectedObjectException>(() => cell.Build(new StringReader("[+]")));
    }

    [Fact]
    public void RejectionInsideAlternativesReachesTheCaller()
    {
        RuleTable cell = Helpers.Table("<<c>> ::= '[' <op> ']' ; <op> ::= '+' | '*' ;", "c=cell", "op=operator");
        // The same refusal still surfaces when op has alternatives, rather than being reported as
        // a failed match.
        Assert.Throws<RejectedObjectException>(() => cell.Build(new StringReader("[+]")));
    }

    [Fact]
    public void ErrorMessagesCarryTheirValues()
    {
        RuleTable digits = Helpers.Table("<<s>> ::= <n> ; <n> ::= {0123456789} ;", "s=expression", "n=number");
        // Both texts are compared exactly, including the line and position numbers.
        Assert.Equal("Error sintáctico en la linea 1, posición 3",
            Assert.Throws<CodeSyntaxErrorException>(() => digits.Build(new StringReader("12 x"))).Message);
        Assert.Equal("Carácter no válido en la linea 1, posición 2",
            Assert.Throws<NotMatchingCharacterException>(() => new RuleTable(new StringReader("<<1a>> ::= 'x' ;"), null)).Message);
        Assert.Equal("La regla u no está definida en la gramática.",
            Assert.Throws<RuleUndefinedException>(() => Helpers.Table("<<s>> ::= <n> <u> ; <n> ::= {0123456789} ;", "s=expression", "n=number").Build(new StringReader("1"))).Message);
        Assert.Equal("Un objeto de compilación de tipo [digits] encontrado por el compilador no fue localizado por la factoría de objetos.",
            Assert.Throws<UnknownObjectKeyException>(() => Helpers.Table(Helpers.Sum, "s=expression", "n=digits").Build(new StringReader("1"))).Message);
    }

    [Fact]
    public void CompilationFeedbackTracesTheBuild()
    {
        RuleTable t = Helpers.Table(Helpers.Sum, Helpers.SumTypes);
        List<string> trace = new List<string>();
        t.OnCompilationFeedback += trace.Add;
        // Tracing is on by default. For 1+2, each of the four message prefixes appears at least
        // once.
        Assert.True(t.DebugMode);
        t.Build(new StringReader("1+2"));
        foreach (string kind in new[] { "ObjectCreated: ", "ObjectCompleted: ", "AddedTo: ", "DiscardObject: " })
            Assert.Contains(trace, m => m.StartsWith(kind));
        t.DebugMode = false;
        trace.Clear();
        t.Build(new StringReader("1+2"));
        // Once DebugMode is off, nothing is reported.
        Assert.Empty(trace);
    }

    [Fact]
    public void SavedGrammarLoadsAndCompiles()
    {
        string path = Path.GetTempFileName();
        using (FileStream stream = File.Create(path))
            new BinaryFormatter().Serialize(stream, Helpers.Table(Helpers.Sum, Helpers.SumTypes));
        // A table saved with BinaryFormatter loads without a factory, so Build fails until one is
        // assigned.
        RuleTable fromFile = RuleTable.FromFile(path);
        Assert.Throws<ObjectFactoryNotDefinedException>(() => fromFile.Build(new StringReader("1")));
        fromFile.Factory = new FormulaFactory();
        Assert.Equal(3, Helpers.Value(fromFile, "1+2"));
        MemoryStream memory = new MemoryStream(File.ReadAllBytes(path));
        RuleTable fromStream = RuleTable.FromStream(memory);
        // FromStream leaves the stream it read unreadable.
        Assert.False(memory.CanRead);
        fromStream.Factory = new FormulaFactory();
        Assert.Equal(-1, Helpers.Value(fromStream, "1-2"));
        File.Delete(path);
        MemoryStream other = new MemoryStream();
        new BinaryFormatter().Serialize(other, new List<string> { "not a table" });
        other.Position = 0;
        // A stream that holds another serialized type is rejected with SerializationException.
        Assert.Throws<SerializationException>(() => RuleTable.FromStream(other));
    }

    [Fact]
    public void CaseSensitiveMatching()
    {
        RuleTable t = Helpers.Table("<<e>> ::= <c> ; <c> ::= '_pi' ;", "e=expression", "c=constant");
        // Matching ignores case by default, so _PI matches '_pi' until CaseSensitive is set.
        Assert.Equal(Math.PI, Helpers.Value(t, "_PI"));
        t.CaseSensitive = true;
        Assert.Throws<InvalidTokenException>(() => t.Build(new StringReader("_PI")));
        Assert.Equal(Math.PI, Helpers.Value(t, "_pi"));
    }

    [Fact]
    public void PropertyGridTextsComeFromResources()
    {
        // The category, display name and description of Optional are read through TypeDescriptor
        // and compared as exact texts.
        PropertyDescriptor optional = TypeDescriptor.GetProperties(typeof(Token))["Optional"];
        Assert.Equal("Sintaxis", optional.Category);
        Assert.Equal("Opcional", optional.DisplayName);
        Assert.Equal("Marcar este item como opcional (no obligatorio).", optional.Description);
    }
}
