using System;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Exception thrown when IFC file parsing fails
    /// </summary>
    public class IFCParseException : Exception
    {
        /// <summary>
        /// Use the inner-exception overload when wrapping a lower-level error so its stack trace is
        /// kept.
        /// </summary>
        public IFCParseException(string message) : base(message)
        {
        }

        public IFCParseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
