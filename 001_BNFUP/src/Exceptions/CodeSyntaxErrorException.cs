namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;


    /// <summary>
    /// Encapsulates a syntax error during the rules analysis stage
    /// </summary>
    public class CodeSyntaxErrorException : Exception {
        /// <summary>
        /// This is raised on a syntax error. The line and position are kept as properties, and the
        /// message is ERR_SYNTAX formatted with them.
        /// </summary>
        public CodeSyntaxErrorException(int line, int pos)
            : base(string.Format(Resources.ERR_SYNTAX, line, pos)) {
            this.Line = line;
            this.Position = pos;
        }

        public int Line { get; private set; }
        public int Position { get; private set; }
    }
}
