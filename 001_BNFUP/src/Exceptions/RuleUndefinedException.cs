namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Rule not defined exception
    /// </summary>
    public class RuleUndefinedException : Exception {
        /// <summary>
        /// This uses the same ERR_RULENOTDEF message. It carries a single rule name in Name.
        /// </summary>
        public RuleUndefinedException(string name)
            : base(Resources.ERR_RULENOTDEF) {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

}
