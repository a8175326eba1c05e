namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Indicates that no factory has been installed for compilation
    /// </summary>
    public class ObjectFactoryNotDefinedException : Exception {
        /// <summary>
        /// This is thrown by Build when no factory was assigned. The message comes from
        /// ERR_NOFACTORY.
        /// </summary>
        public ObjectFactoryNotDefinedException()
            : base(Resources.ERR_NOFACTORY) {
        }

    }
}
