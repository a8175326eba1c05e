namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Rule not defined exception
    /// </summary>
    public class RuleNotDefinedException : Exception {
        /// <summary>
        /// Rules holds the undefined names as a single string, which ERR_RULENOTDEF is formatted
        /// with. Unlike the other exceptions, it has a public setter.
        /// </summary>
        public RuleNotDefinedException(string names)
            : base(string.Format(Resources.ERR_RULENOTDEF, names)) {
            this.Rules = names;
        }

        public string Rules { get; set; }
    }
}
