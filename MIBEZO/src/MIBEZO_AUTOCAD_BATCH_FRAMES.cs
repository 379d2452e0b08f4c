/*
 * Plain data types for a structural model and its batch edits. Joints carry coordinates and six
 * restraint flags, and frames carry start and end joint numbers, a section, a rotation angle and
 * six offsets. Further types describe sections, load patterns and a 3D bounding box. Request
 * structs describe frames by joint numbers or by end coordinates, and a result class tallies a
 * batch. Language helpers map AmsLanguage to integer codes, cultures, ISO codes and right-to-left
 * layout, and the language-change event arguments expose culture and layout for the new language.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class JointData
    {
        public int Index { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public int FixX { get; set; }
        public int FixY { get; set; }
        public int FixZ { get; set; }
        public int FixRx { get; set; }
        public int FixRy { get; set; }
        public int FixRz { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// True when any of the six fix flags is nonzero. Example: only FixZ = 1 gives true, and
        /// all six at 0 gives false.
        /// </summary>
        public bool IsRestrained
        {
            get { return FixX != 0 || FixY != 0 || FixZ != 0 || FixRx != 0 || FixRy != 0 || FixRz != 0; }
        }
    }

    public sealed class FrameData
    {
        public int Index { get; set; }
        public int StartJoint { get; set; }
        public int EndJoint { get; set; }
        public int Section { get; set; }
        public double RotateAngle { get; set; }
        public double Length { get; set; }
        public bool IsSelected { get; set; }
        public double DeltaX1 { get; set; }
        public double DeltaY1 { get; set; }
        public double DeltaZ1 { get; set; }
        public double DeltaX2 { get; set; }
        public double DeltaY2 { get; set; }
        public double DeltaZ2 { get; set; }
    }

    public sealed class SectionInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int MaterialIndex { get; set; }
        public double Area { get; set; }
        public double I22 { get; set; }
        public double I33 { get; set; }
        public double TorsionalConstant { get; set; }
    }

    public sealed class LoadPatternInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double SelfWeight { get; set; }
    }

    /// <summary>
    /// All fields are public and mutable. When IsEmpty is set, every Size property returns 0
    /// whatever the bounds hold.
    /// </summary>
    public struct BoundingBox3D
    {
        public double MinX;
        public double MinY;
        public double MinZ;
        public double MaxX;
        public double MaxY;
        public double MaxZ;
        public bool IsEmpty;

        /// <summary>
        /// Otherwise the size is Max minus Min. Example: MinX 2, MaxX 10 gives SizeX 8.
        /// </summary>
        public double SizeX { get { return IsEmpty ? 0.0 : MaxX - MinX; } }
        public double SizeY { get { return IsEmpty ? 0.0 : MaxY - MinY; } }
        public double SizeZ { get { return IsEmpty ? 0.0 : MaxZ - MinZ; } }
    }

    public struct FrameRequest
    {
        public int JointI;
        public int JointJ;
        public int Section;
        public double RotateAngle;
        public double DeltaX1;
        public double DeltaY1;
        public double DeltaZ1;
        public double DeltaX2;
        public double DeltaY2;
        public double DeltaZ2;

        /// <summary>
        /// A struct constructor must assign every field, so all six offsets start at 0. The
        /// rotation angle defaults to 0.
        /// </summary>
        public FrameRequest(int jointI, int jointJ, int section, double rotateAngle = 0.0)
        {
            JointI = jointI;
            JointJ = jointJ;
            Section = section;
            RotateAngle = rotateAngle;
            DeltaX1 = 0.0;
            DeltaY1 = 0.0;
            DeltaZ1 = 0.0;
            DeltaX2 = 0.0;
            DeltaY2 = 0.0;
            DeltaZ2 = 0.0;
        }
    }

    /// <summary>
    /// Unlike FrameRequest, a beam is described by two end coordinates rather than joint numbers,
    /// and it has no offsets.
    /// </summary>
    public struct BeamRequest
    {
        public double X1;
        public double Y1;
        public double Z1;
        public double X2;
        public double Y2;
        public double Z2;
        public int Section;
        public double RotateAngle;

        /// <summary>
        /// Example: a beam from (0,0,3) to (6,0,3) with section 2 and the default rotation of 0.
        /// </summary>
        public BeamRequest(double x1, double y1, double z1, double x2, double y2, double z2, int section, double rotateAngle = 0.0)
        {
            X1 = x1;
            Y1 = y1;
            Z1 = z1;
            X2 = x2;
            Y2 = y2;
            Z2 = z2;
            Section = section;
            RotateAngle = rotateAngle;
        }
    }

    public sealed class BatchResult
    {
        public int Requested { get; set; }
        public int Created { get; set; }
        public int Skipped { get; set; }
        public int Failed { get; set; }
        public bool Cancelled { get; set; }
        /// <summary>
        /// Skipped items do not affect Success. Example: Requested 5, Created 3, Skipped 2, Failed
        /// 0, not cancelled gives true, while a single failure gives false.
        /// </summary>
        public bool Success { get { return Failed == 0 && !Cancelled; } }
        /// <summary>
        /// Both lists start empty and have private setters, so callers can add to them but never
        /// replace them or see null.
        /// </summary>
        public List<int> FrameIndices { get; private set; } = new List<int>();
        public List<string> Errors { get; private set; } = new List<string>();
    }

    #region Multi-language support (AMS Structures PRO)

    /// <summary>
    /// Raised whenever the active plugin language is changed (in-session).
    /// Handlers can read <see cref="NewLanguage"/>, <see cref="Culture"/> and
    /// <see cref="IsRightToLeft"/> to re-culture and re-layout their UI.
    /// </summary>
    public sealed class LanguageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments for a language change. Culture and IsRightToLeft are worked out from
        /// NewLanguage each time they are read.
        /// </summary>
        public LanguageChangedEventArgs(AmsLanguage oldLanguage, AmsLanguage newLanguage)
        {
            OldLanguage = oldLanguage;
            NewLanguage = newLanguage;
        }

        public AmsLanguage OldLanguage { get; private set; }
        public AmsLanguage NewLanguage { get; private set; }

        /// <summary>Culture matching <see cref="NewLanguage"/> (en / ar / ru).</summary>
        public System.Globalization.CultureInfo Culture { get { return AmsLanguages.GetCulture(NewLanguage); } }

        /// <summary>True when the new language is written right-to-left (Arabic).</summary>
        public bool IsRightToLeft { get { return AmsLanguages.IsRightToLeft(NewLanguage); } }
    }

    /// <summary>
    /// Helpers mapping <see cref="AmsLanguage"/> to cultures and right-to-left behavior.
    /// </summary>
    public static class AmsLanguages
    {
        /// <summary>Converts an integer language code (0/1/2) to <see cref="AmsLanguage"/>; unknown values fall back to English.</summary>
        public static AmsLanguage FromCode(int code)
        {
            // Example: 2 returns Russian, while 0, 7 or -1 all return English.
            switch (code)
            {
                case 1: return AmsLanguage.Arabic;
                case 2: return AmsLanguage.Russian;
                default: return AmsLanguage.English;
            }
        }

        /// <summary>Returns a frozen <see cref="System.Globalization.CultureInfo"/> for the language (invariant culture if the culture is unavailable).</summary>
        public static System.Globalization.CultureInfo GetCulture(AmsLanguage language)
        {
            try
            {
                switch (language)
                {
                    // Arabic maps to the neutral culture "ar", while Russian and English map to
                    // the specific cultures "ru-RU" and "en-US".
                    case AmsLanguage.Arabic: return System.Globalization.CultureInfo.GetCultureInfo("ar");
                    case AmsLanguage.Russian: return System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
                    default: return System.Globalization.CultureInfo.GetCultureInfo("en-US");
                }
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        /// <summary>True only for languages written right-to-left (currently Arabic).</summary>
        public static bool IsRightToLeft(AmsLanguage language) { return language == AmsLanguage.Arabic; }

        /// <summary>Short ISO 639-1 code ("en" / "ar" / "ru").</summary>
        public static string GetIsoCode(AmsLanguage language)
        {
            // Unlike GetCulture, this returns only the neutral code, so English gives "en"
            // although its culture is "en-US".
            switch (language)
            {
                case AmsLanguage.Arabic: return "ar";
                case AmsLanguage.Russian: return "ru";
                default: return "en";
            }
        }
    }

    #endregion
}
