/*
 * Carries a rule name alongside a fixed resource message that does not include it.
 */
namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// No matching rule exception
    /// </summary>
    public class NoMatchingRuleException : Exception {
        /// <summary>
        /// Callers must read Name to learn which name was passed in.
        /// </summary>
        public NoMatchingRuleException(string name)
            : base(Resources.ERR_NOMATCHRULE) {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
