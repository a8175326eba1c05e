namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Unknown object key exception
    /// </summary>
    public class UnknownObjectKeyException : Exception {
        /// <summary>
        /// Build throws this when the factory returns null for a type. Key holds that
        /// CompilableType.
        /// </summary>
        public UnknownObjectKeyException(string key)
            : base(Resources.ERR_UNKNOWNOBJECT) {
            this.Key = key;
        }

        public string Key { get; private set; }
    }
}
