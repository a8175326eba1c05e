namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Not matching character exception
    /// </summary>
    public class NotMatchingCharacterException : Exception {
        /// <summary>
        /// The message comes from ERR_CHARNOTMATCH. The line and position of the offending
        /// character are kept as properties.
        /// </summary>
        public NotMatchingCharacterException(int line, int pos)
            : base(Resources.ERR_CHARNOTMATCH) {
            Line = line;
            Position = pos;
        }

        public int Line { get; private set; }
        public int Position { get; private set; }

    }

}
