/*
 * Exception for rejected section dimension or material edits, carrying an error code, the
 * offending parameter name and messages in three languages.
 */
using System;

namespace MIBEZO
{
    /// <summary>Typed error for section dimension/material edits.</summary>
    [Serializable]
    public partial class SectionEditException : Exception
    {
        public SectionEditErrorCode Code { get; private set; }
        public string ParamName { get; private set; }
        public string MessageEn { get; private set; }
        public string MessageAr { get; private set; }
        public string MessageRu { get; private set; }

        /// <summary>
        /// This constructor passes info only to the base Exception and reads nothing itself, so the
        /// added properties keep their defaults here.
        /// </summary>
        protected SectionEditException(System.Runtime.Serialization.SerializationInfo info,
                                       System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
