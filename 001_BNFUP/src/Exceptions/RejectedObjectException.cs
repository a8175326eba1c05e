using System;
using BNFUP.Properties;

namespace BNFUP.Exceptions {

    /// <summary>
    /// The object factory rejected the creation of a compilable object
    /// </summary>
    public class RejectedObjectException : Exception {
        /// <summary>
        /// Parent and Child record the two names involved when the factory refuses to create an
        /// object. The message is fixed.
        /// </summary>
        public RejectedObjectException(string parent, string child)
            : base(Resources.ERR_REJECTEDOBJECT) {
            Parent = parent;
            this.Child = child;
        }

        public string Parent { get; private set; }
        public string Child { get; private set; }

    }
}
