/*
 * Signals a second root rule and carries no data beyond the fixed ERR_ROOTDUPLICATED message.
 */
namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Duplicated root rule exception
    /// </summary>
    public class DuplicatedRootRuleException : Exception {
        public DuplicatedRootRuleException()
            : base(Resources.ERR_ROOTDUPLICATED) {
        }
                
    }
}
