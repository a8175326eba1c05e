namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// The compilable object class associated to the ROOT rule hasn't been defined
    /// </summary>
    public class RootObjectNotDefinedException : Exception {
        /// <summary>
        /// The message comes from ERR_ROOTOBJECTNOTDEF. It carries no rule or type data.
        /// </summary>
        public RootObjectNotDefinedException()
            : base(Resources.ERR_ROOTOBJECTNOTDEF) {
        }

    }
}
