using System.Collections.Generic;

using BNFUP.Rules;

namespace BNFUP.Interfaces
{
    /// <summary>
    /// IRuleItem
    /// 
    /// An interface providing basic methods and properties for individual rule items
    /// </summary>
    public interface IRuleItem 
    {
        /// <summary>
        /// Set once the item has been fully built.
        /// </summary>
        bool Completed {get; set;}

        // Whether the component is an optional part
        bool Optional { get; set; }

        // Description of the item in the internal language of the application
        string Description { get; }

        // Returns the child items of this item
        IEnumerable<IRuleItem> Childs { get; }
       
        // Text that represents the item, when building rule strings
        string GetText();

        // Applies changes to nonterminal names
        void UpdateRule(string name, RuleBase rule, string current);

        // Applies changes to rule objects
        void ChangeRule(RuleBase oldrule, RuleBase newrule, string current);

        // Applies deletion of rule objects
        void DeleteRule(RuleBase rule, string current);

        // Item building and structure checking
        bool Matches(Parser parser);
        /// <summary>
        /// Matches tests whether the parser input fits this item; Build constructs the item from
        /// it.
        /// </summary>
        void Build(Parser parser);
    }
}
