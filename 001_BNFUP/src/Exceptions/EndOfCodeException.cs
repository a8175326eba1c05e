namespace BNFUP.Exceptions {
    using System;
    using BNFUP.Properties;

    /// <summary>
    /// End of code exception.
    /// </summary>
    public class EndOfCodeException : Exception {
        /// <summary>
        /// This is thrown with the ERR_NOCODE message and carries no position.
        /// </summary>
        public EndOfCodeException()
            : base(Resources.ERR_NOCODE) {
        }
                
    }
}
