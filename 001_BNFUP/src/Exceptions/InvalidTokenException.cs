namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// Invalid token exception
    /// </summary>
    public class InvalidTokenException : Exception {
        /// <summary>
        /// This overload uses the ERR_INVALIDTOKEN resource formatted with the token text, line and
        /// position, which are also kept as properties.
        /// </summary>
        public InvalidTokenException(string token, int line, int position)
            : base(string.Format(Resources.ERR_INVALIDTOKEN, token, line, position)) {
            this.Token = token;
            this.Line = line;
            this.Position = position;
        }
        /// <summary>
        /// This overload lets the caller supply the message and keeps the same token, line and
        /// position data.
        /// </summary>
        public InvalidTokenException(string token, int line, int position, string message)
            : base(message) {
            this.Token = token;
            this.Line = line;
            this.Position = position;
        }

        public string Token { get; private set; }
        public int Line { get; private set; }
        public int Position { get; private set; }
    }
}
