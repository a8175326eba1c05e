/*
 * Contract for items in an editable rule tree. An item offers toolstrip options and performs the
 * chosen one, given its parent, grandparent, rule table and clipboard. It also manages its
 * children by integer index.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using BNFUP.Rules;

namespace BNFUP.Interfaces
{
    public enum EditActions { Delete, Cut, Copy, Paste, Enlist, Extract, Free, Up, Down, 
                              New, Simplify, Alternatives };

    public interface IEditableItem  
    {
        bool CanCopy { get; }
        int ItemIndex { get; set; }

        IEnumerable<ToolStripItem> EditOptions(IEditableItem parent, IEditableItem gparent, IRuleItemClipboard clipboard);
        bool PerformAction(ToolStripItem action, IEditableItem parent, IEditableItem gparent, RuleTable rules, IRuleItemClipboard clipboard);

        void AddChild(IRuleItem item);
        void RemoveChild(int item);
        void ReplaceChild(int item1, IRuleItem item2);
        void InsertAfter(int item1, IRuleItem item2);
        void MoveUp(int item);
        void MoveDown(int item);
        /// <summary>
        /// dlgItems passes true for types listed as item types, and false for concrete item types
        /// and for RuleBase.
        /// </summary>
        bool ValidateType(System.Type t, bool generic);
    }
}
