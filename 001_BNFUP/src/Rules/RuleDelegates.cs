/*
 * Callback signatures for compiler messages, identifier changes and a new root rule.
 */
namespace BNFUP.Rules
{
    public delegate void CompilerEventHandler(string ev);

    public delegate void IdChangedEventHandler(string newid);

    public delegate void RootChangedHandler(RuleBase newroot);
}
