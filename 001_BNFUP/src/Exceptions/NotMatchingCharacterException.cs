namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Not matching character exception
    /// </summary>
    public class NotMatchingCharacterException : Exception {
        /// <summary>
        /// The message is ERR_CHARNOTMATCH formatted with the line and position of the offending
        /// character, which are also kept as properties.
        /// </summary>
        public NotMatchingCharacterException(int line, int pos)
            : base(string.Format(Resources.ERR_CHARNOTMATCH, line, pos)) {
            Line = line;
            Position = pos;
        }

        public int Line { get; private set; }
        public int Position { get; private set; }

    }

}
