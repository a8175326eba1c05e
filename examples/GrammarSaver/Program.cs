using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BNFUP.Rules;

namespace GrammarSaver
{
    /// <summary>
    /// Reads a grammar text and a list of "rule type" lines, gives each listed rule its
    /// CompilableType and writes the table with BinaryFormatter, the form that RuleTable.FromFile
    /// and RuleTable.FromStream read.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: GrammarSaver <grammar text> <rule types> <saved grammar>");
                return 1;
            }
            RuleTable table;
            using (StreamReader rdr = new StreamReader(args[0]))
                table = new RuleTable(rdr, null);
            foreach (string line in File.ReadAllLines(args[1]))
            {
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                RuleBase rule = table.GetRule(parts[0]);
                if (rule == null || parts.Length != 2)
                {
                    Console.Error.WriteLine("not a rule and its type: " + line);
                    return 1;
                }
                rule.CompilableType = parts[1];
            }
            using (FileStream stream = new FileStream(args[2], FileMode.Create, FileAccess.Write))
                new BinaryFormatter().Serialize(stream, table);
            return 0;
        }
    }
}
