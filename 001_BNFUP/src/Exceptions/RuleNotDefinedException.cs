namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Rule not defined exception
    /// </summary>
    public class RuleNotDefinedException : Exception {
        /// <summary>
        /// Rules holds the undefined names as a single string. Unlike the other exceptions, it has
        /// a public setter.
        /// </summary>
        public RuleNotDefinedException(string names)
            : base(Resources.ERR_RULENOTDEF) {
            this.Rules = names;
        }

        public string Rules { get; set; }
    }
}
