using System;

namespace MIBEZO
{
    /// <summary>Data-specific fault so the add-in boundary can map it by its code
    /// — never by sniffing the message.</summary>
    public sealed class AddInDataException : InvalidOperationException
    {
        public AddInDataErrorCode Code { get; private set; }

        public AddInDataException(AddInDataErrorCode code, string message)
            : base(message)
        {
            // Code is set only here; callers map the failure by it, not by the message text.
            Code = code;
        }
    }
}
