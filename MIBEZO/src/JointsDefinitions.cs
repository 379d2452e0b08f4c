/*
 * Holds program-wide static state for textures, texture pixel rasters, joints, frames, the Jaez
 * and Aamood reinforcement groups and snapping options, plus three empty element subclasses. The
 * texture and raster members are accessor objects built from lambdas that read or write one
 * property of the model entries, so callers reach StructuralModelStore data through static names.
 * Most other members are plain static ints and doubles that serve as display switches or numeric
 * defaults. Frame combines ShowPower and LoadDisplayMode to decide which span loads are drawn.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using LibTessDotNet;
using System;
using System.Linq;
using System.Windows.Forms;
namespace MIBEZO
{
    internal class Textures
    {
        /// <summary>
        /// Holds the last count read or set through Number. The getter refreshes it from the model
        /// on every call.
        /// </summary>
        private static int _number;
        public static int Numberd;
        public static int Selected;

        public static int Number
        {
            get { _number = StructuralModelStore.Instance.Model.Textures.Count; return _number; }
            // Clamps a negative request to 0, removes texture entries while the collection holds
            // more than the target, then asks TextureStoreAccess to make room for that many.
            // Setting -3 therefore empties the collection. Setting a value above the current count
            // removes nothing and only calls EnsureCapacity.
            set
            {
                _number = value < 0 ? 0 : value;
                IndexedEntityCollection<StructuralTexture> coll = StructuralModelStore.Instance.Model.Textures;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                TextureStoreAccess.EnsureCapacity(_number);
            }
        }

        /// <summary>
        /// Each accessor pairs a read lambda and a write lambda for one texture field. This group
        /// targets the texture itself.
        /// </summary>
        public static readonly TextureString1D Name = new TextureString1D(
            t => t.Name, (t, v) => t.Name = v);
        public static readonly TextureString1D Source = new TextureString1D(
            t => t.Source, (t, v) => t.Source = v);
        public static readonly TextureDouble1D Width = new TextureDouble1D(
            t => t.Width, (t, v) => t.Width = v);
        public static readonly TextureDouble1D Height = new TextureDouble1D(
            t => t.Height, (t, v) => t.Height = v);
        public static readonly TextureInt1D WidthPix = new TextureInt1D(
            t => t.WidthPix, (t, v) => t.WidthPix = v);
        public static readonly TextureInt1D HeightPix = new TextureInt1D(
            t => t.HeightPix, (t, v) => t.HeightPix = v);
        /// <summary>
        /// The names ending in d reach the same fields through each texture's Draft, so they read
        /// and write a separate set of values from the group above.
        /// </summary>
        public static readonly TextureString1D Named = new TextureString1D(
            t => t.Draft.Name, (t, v) => t.Draft.Name = v);
        public static readonly TextureString1D Sourced = new TextureString1D(
            t => t.Draft.Source, (t, v) => t.Draft.Source = v);
        public static readonly TextureDouble1D Widthd = new TextureDouble1D(
            t => t.Draft.Width, (t, v) => t.Draft.Width = v);
        public static readonly TextureDouble1D Heightd = new TextureDouble1D(
            t => t.Draft.Height, (t, v) => t.Draft.Height = v);
        public static readonly TextureInt1D WidthPixd = new TextureInt1D(
            t => t.Draft.WidthPix, (t, v) => t.Draft.WidthPix = v);
        public static readonly TextureInt1D HeightPixd = new TextureInt1D(
            t => t.Draft.HeightPix, (t, v) => t.Draft.HeightPix = v);
    }

    internal class TextImagesPixels
    {
        public static int Number;
        public static int WW;
        public static int HH;
        public static int SelectedToImage;

        public static readonly TexturePixelByte3D alpha = new TexturePixelByte3D(r => r.Alpha);
        public static readonly TexturePixelByte3D blue = new TexturePixelByte3D(r => r.Blue);
        public static readonly TexturePixelByte3D green = new TexturePixelByte3D(r => r.Green);
        public static readonly TexturePixelByte3D red = new TexturePixelByte3D(r => r.Red);
        /// <summary>
        /// Setting W keeps a positive current height and changes only the width. When the height is
        /// not yet positive, the new value is used for both sides. For example, W = 64 on a raster
        /// of height 0 requests 64 by 64, while W = 64 with height 32 requests 64 by 32.
        /// </summary>
        public static readonly TextureRasterInt1D W = new TextureRasterInt1D(
            r => r.PixelWidth,
            (r, v) => r.EnsureCapacity(v, r.PixelHeight > 0 ? r.PixelHeight : v));
        /// <summary>
        /// Mirrors W: setting H keeps a positive current width, and otherwise uses the new value as
        /// the width too.
        /// </summary>
        public static readonly TextureRasterInt1D H = new TextureRasterInt1D(
            r => r.PixelHeight,
            (r, v) => r.EnsureCapacity(r.PixelWidth > 0 ? r.PixelWidth : v, v));
    }

    internal class Joint
    {
        public static int Number;
        public static int Assignments;
        public static int UniqueNamesJshow;
        public static int ShowPower;
        public static int ShowPowerValue;
        public static int SelectedforProp;
        public static int ShowSpring;
        public static int DrawRestrainsandSprings;
        public static int ShowMass;
        public static int Localaxis;
    };

    internal class Frame
    {
        public static int Number;
        public static int MomentReleases;
        public static int SecondaryOrMainly;
        public static int AnalisesSecNumbers;
        public static int AnalisesSecNumbersBeam;
        /// <summary>Result station spacing (m) of the stair and strip runs.</summary>
        public static double AnalisesSecDis = 0.5;
        public static int Localaxis;
        public static int Assignments;
        public static int ShowPower;
        public static int ShowPowerValue;
        // Mode 4 = temperature only.
        public static int LoadDisplayMode;
        public static int SelectedforProp;
        public static int EndReleasesShow;
        public static int SpringsShow;
        public static int SectionsShow;
        public static int MaterialShow;
        public static int UniqueNamesFshow;

        /// <summary>
        /// True if hot paths should run mechanical span-load geometry for either the
        /// forces-only mode 0 or the moment-only mode 1.
        /// </summary>
        public static bool WantsSpanMechanicalLoads
        {
            get
            {
                // Modes 0 and 1 are the only modes in which IncludeSpanLoad can return true. Any
                // other mode, or a ShowPower other than 1, makes this false.
                return ShowPower == 1 && (LoadDisplayMode == 0 || LoadDisplayMode == 1);
            }
        }

        public static bool WantsTemperatureLoads
        {
            // This can never be true together with WantsSpanMechanicalLoads, because that property
            // requires mode 0 or 1.
            get { return ShowPower == 1 && LoadDisplayMode == 4; }
        }

        /// <summary>
        /// Filter span loads by load direction: LoadDisplayMode 0 keeps only force
        /// rows; mode 1 keeps only moment rows.
        /// </summary>
        public static bool IncludeSpanLoad(bool isMoment)
        {
            // ShowPower is the master switch: with any value other than 1, no span load is
            // included, whatever the mode.
            if (!(ShowPower == 1)) return false;
            if (LoadDisplayMode == 0) return !isMoment;
            if (LoadDisplayMode == 1) return isMoment;
            // Modes other than 0 and 1, including temperature mode 4, drop every span load here,
            // whether it is a force or a moment.
            return false;
        }
    };

    internal class Jaez
    {
        public static int Number;
        public static int SelectByJawaez;
        public static int UniqueNamesShow;
        /// <summary>
        /// The edge and middle Irsaa defaults start at 4 and 3 for both the upper and lower side.
        /// Tarakob starts at 50 up and 40 down.
        /// </summary>
        public static double IrsaaUpEdge = 4;
        public static double IrsaaUpMiddle = 3;
        public static double TarakobUp = 50;
        public static double TarakobDn = 40;
        public static double IrsaaDnEdge = 4;
        public static double IrsaaDnMiddle = 3;
        public static int LReinforcementShow;
        public static int SReinforcementShow;
        public static int SubReinforcementShow;
        public static int SubReinforcementSShow;
        public static int LReinforcementShow3D;
        public static int SReinforcementShow3D;
        /// <summary>
        /// The d copies start from the same defaults but are separate static storage, so changing
        /// one set leaves the other as it was.
        /// </summary>
        public static double IrsaaUpEdged = 4;
        public static double IrsaaUpMiddled = 3;
        public static double IrsaaDnEdged = 4;
        public static double IrsaaDnMiddled = 3;
        public static double TarakobUpd = 50;
        public static double TarakobDnd = 40;
    };

    internal class Aamood
    {
        public static int Number;
        public static int SelectByAamood;
        public static int UniqueNamesShow;
        public static int LReinforcementShow;
        public static int SReinforcementShow;
        public static int SubReinforcementShow;
        public static int SubReinforcementSShow;
        public static int LReinforcementShow3D;
        public static int SReinforcementShow3D;
        /// <summary>
        /// Uses the same defaults as the Jaez group, but Aamood has no d copies.
        /// </summary>
        public static double IrsaaUpEdge = 4;
        public static double IrsaaUpMiddle = 3;
        public static double TarakobUp = 50;
        public static double TarakobDn = 40;
        public static double IrsaaDnEdge = 4;
        public static double IrsaaDnMiddle = 3;
    };

    internal class Snap
    {
        public static int Joints;
        public static int LineEndsandMidpoints;
        public static int GridIntersections;
        public static int LinesandFrames;
        public static int Edges;
        public static int PerpendicularProjections;
        public static int PerpendicularToGrid;
        public static int Intersections;
        public static int FineGrid;
        public static int Extensions;
        public static int Prallels;
        public static int IntelligentSnap;
        public static int IntelligentSnap3D;
        public static int AlignmentHV;
        public static int ExtrudedElements;
        /// <summary>
        /// Enabled starts at 1 and CapturePixels at 4. Every other flag here, WorkPlane and
        /// FineGridValue all start at 0.
        /// </summary>
        public static int Enabled = 1;
        public static int WorkPlane = 0;
        public static int CapturePixels = 4;
        public static double FineGridValue;
    };

    /// <summary>
    /// These three subclasses add no members and behave exactly like their base element types.
    /// </summary>
    public class StripElements : StructuralStripElement { }
    public class JaezElements : StructuralJaezElement { }
    public class AamoodElements : StructuralAamoodElement { }

}
