/*
 * Carries the repeated rule name alongside a fixed resource message.
 */
namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Duplicate rule name
    /// </summary>
    public class DuplicateRuleNameException : Exception {
        /// <summary>
        /// The name is not formatted into the message, so callers must read RuleName to get it.
        /// </summary>
        public DuplicateRuleNameException(string name)
            : base(Resources.ERR_DUPLICATENAME) {
            this.RuleName = name;
        }

        public string RuleName { get; private set; }
    }
}
