namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Root rule not defined exception
    /// </summary>
    public class RootRuleNotDefinedException : Exception {
        /// <summary>
        /// The message comes from ERR_NOTROOTRULE. It carries no rule name.
        /// </summary>
        public RootRuleNotDefinedException()
            : base(Resources.ERR_NOTROOTRULE) {
        }
                
    }
}
