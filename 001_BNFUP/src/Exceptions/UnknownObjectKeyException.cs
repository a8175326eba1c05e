namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Unknown object key exception
    /// </summary>
    public class UnknownObjectKeyException : Exception {
        /// <summary>
        /// Build throws this when the factory returns null for a type. Key holds that
        /// CompilableType, and the ERR_UNKNOWNOBJECT message is formatted with it.
        /// </summary>
        public UnknownObjectKeyException(string key)
            : base(string.Format(Resources.ERR_UNKNOWNOBJECT, key)) {
            this.Key = key;
        }

        public string Key { get; private set; }
    }
}
