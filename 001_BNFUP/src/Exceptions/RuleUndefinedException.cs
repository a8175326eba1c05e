namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Rule not defined exception
    /// </summary>
    public class RuleUndefinedException : Exception {
        /// <summary>
        /// This uses the same ERR_RULENOTDEF message, formatted with the single rule name it
        /// carries in Name.
        /// </summary>
        public RuleUndefinedException(string name)
            : base(string.Format(Resources.ERR_RULENOTDEF, name)) {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

}
