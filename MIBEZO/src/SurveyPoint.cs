using System;

namespace MIBEZO
{
    /// <summary>Thrown by the survey-point operations so the add-in boundary can map
    /// the failure by its code — never by sniffing the message text.</summary>
    public sealed class SurveyPointException : InvalidOperationException
    {
        public SurveyPointErrorCode Code { get; private set; }

        public SurveyPointException(SurveyPointErrorCode code, string message)
            : base(message)
        {
            Code = code;
        }
    }

    /// <summary>
    /// A survey point: an independent lookup point with exact stored coordinates.
    ///
    /// <para>The point does not move with the model: editing geometry never changes
    /// the stored X/Y/Z. Consumers that need the current model position do their own
    /// geometry lookup by <see cref="Name"/>.</para>
    ///
    /// <para>Coordinates are stored in metres, exactly as supplied and without
    /// rounding.</para>
    /// </summary>
    public sealed class SurveyPointData
    {
        /// <summary>Opaque key. Pass back unchanged on update / delete.</summary>
        public int Id { get; set; }

        /// <summary>Display name.</summary>
        public string Name { get; set; }

        /// <summary>X of the point, in metres, stored exactly as supplied.</summary>
        public double X { get; set; }

        /// <summary>Y of the point, in metres, stored exactly as supplied.</summary>
        public double Y { get; set; }

        /// <summary>Z of the point, in metres, stored exactly as supplied.</summary>
        public double Z { get; set; }

        /// <summary>Optional note.</summary>
        public string Description { get; set; }

        /// <summary>Data owner.</summary>
        public string OwnerAddInId { get; set; }

        public SurveyPointData Clone()
        {
            // The copy is shallow, but every field is a value type or an immutable string, so it
            // is independent of the source.
            return (SurveyPointData)MemberwiseClone();
        }
    }
}
