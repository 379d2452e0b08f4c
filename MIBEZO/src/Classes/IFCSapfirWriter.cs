/*
 * Exports the structural and architectural model, read through StructuralModelAnalysisBridge and
 * the section, shell and stair stores, as an IFC2X3 STEP text file streamed line by line. Write
 * opens an ASCII stream, and WriteFile runs a fixed order: header, units and the
 * project/site/building tree, then storeys, then the optional frames, rebar, shells, architectural
 * walls with their fills, and stairs, and last the containment relations. Every entity goes
 * through Ent, which hands out rising #IDs, so an entity can only reference IDs written before it.
 * Products are assigned to a storey by Z through FindStorey and collected in _contained until
 * WriteContainment links them. Coordinates arrive in metres and are scaled by Mm to the file's
 * millimetre length unit.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MIBEZO;
using MIBEZO.Core.Model;
using CsvHelper;
using ETABSv1;



namespace MIBEZO.Classes
{
    /// <summary>
    /// Only the static Write creates an instance, through the private constructor, so each writer
    /// and its ID counters and caches belong to exactly one output stream.
    /// </summary>
    internal sealed class IFCSapfirWriter
    {
        private const double Mm = 1000.0; // meter → IFC file unit (millimetre)
        /// <summary>
        /// One micrometre in metres: lengths, thicknesses and sizes below it count as zero, and it
        /// is also the tolerance for merging coincident points in UniquePlanPoints and
        /// TryBuildWallGeometry.
        /// </summary>
        private const double MinSizeM = 0.000001;
        /// <summary>
        /// Sixty-four characters indexed by CvTo64 with n % 64, so each output character of a
        /// GlobalId carries six bits.
        /// </summary>
        private const string ConversionTable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        private readonly StreamWriter _sw;
        private readonly ExportOptions _options;
        private readonly string _version;
        /// <summary>
        /// Last ID returned by Ent; it starts at 0, so the first entity written is #1 and each
        /// later one is one higher.
        /// </summary>
        private int _nextId;
        /// <summary>
        /// Set once in WriteHeader and then referenced by every rooted entity and relation, so
        /// WriteHeader has to run before any other writer.
        /// </summary>
        private int _ownerHistory;
        /// <summary>
        /// Representation context that every IFCSHAPEREPRESENTATION in the file points at.
        /// </summary>
        private int _bodyContext;
        /// <summary>
        /// Shared origin point used by the context, by sweep axes and by placements that sit at a
        /// local origin.
        /// </summary>
        private int _origin3;
        private int _dirZ;
        private int _dirX;
        /// <summary>
        /// Storey placements are written relative to this placement.
        /// </summary>
        private int _buildingPlacement; // #ID of the Building's LocalPlacement
        /// <summary>
        /// Set at the end of WriteHeader; WriteSpatialTree reads it to aggregate the storeys under
        /// the building.
        /// </summary>
        private int _buildingId;

        /// <summary>
        /// Cache of IFCDIRECTION IDs keyed by the three RoundKey strings joined with '|', so
        /// vectors equal to six decimals share one entity; the three unit axes are seeded in
        /// WriteHeader with keys in the same format, such as "0|0|1".
        /// </summary>
        private readonly Dictionary<string, int> _directions = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Maps a material index to its IFCMATERIAL ID so each material is written once.
        /// </summary>
        private readonly Dictionary<int, int> _materials = new Dictionary<int, int>();
        /// <summary>
        /// Maps "type entity:section index" to an element type ID so each pair is written once.
        /// </summary>
        private readonly Dictionary<string, int> _sectionTypes = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Maps "pset name:section index:label" to a property set ID so identical sets are written
        /// once.
        /// </summary>
        private readonly Dictionary<string, int> _psets = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Storeys in creation order; index 0 is the fallback for every product, and
        /// WriteSpatialTree always leaves at least one entry.
        /// </summary>
        private readonly List<StoreyRec> _storeys = new List<StoreyRec>();
        /// <summary>
        /// Storey entity ID to the product IDs placed in it; AddContained fills it and
        /// WriteContainment writes one relation per key.
        /// </summary>
        private readonly Dictionary<int, List<int>> _contained = new Dictionary<int, List<int>>();

        /// <summary>
        /// Bookkeeping for one written storey; ElevationM drives only FindStorey, because the
        /// storey entity itself is written with elevation 0 and a placement at the building origin.
        /// </summary>
        private struct StoreyRec
        {
            public int Id;            // #ID of the IfcBuildingStorey
            public int PlacementId;   // #ID of its LocalPlacement
            public double ElevationM; // Z of the storey (meters)
            /// <summary>
            /// Storey name before Sanitize is applied.
            /// </summary>
            public string Name;
        }

        private IFCSapfirWriter(StreamWriter sw, ExportOptions options, string version)
        {
            // The stream is owned by Write's using block, not by this instance.
            _sw = sw;
            _options = options ?? new ExportOptions();
            // A missing version becomes "AMS"; any other value is passed through Sanitize because
            // it is embedded in quoted STEP strings in FILE_NAME and IFCAPPLICATION.
            _version = string.IsNullOrEmpty(version) ? "AMS" : Sanitize(version);
        }

        /// <summary>
        /// Entry point: writes the whole IFC file to filePath in a single pass, overwriting any
        /// existing file because append is false.
        /// </summary>
        public static void Write(string filePath, MainForm mainForm, ExportOptions options)
        {
            // A null form gives the version "AMS".
            var version = mainForm != null ? mainForm.thisVersion : "AMS";
            options = options ?? new ExportOptions();
            // US-ASCII with a replacement fallback turns any non-ASCII character that reaches the
            // stream into '?' instead of throwing; names are already passed through Sanitize,
            // which encodes such characters as \X2\ hex runs.
            var enc = Encoding.GetEncoding("us-ascii", EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);

            // The using block disposes the writer and closes the file even when an export step
            // throws, leaving a partial file behind.
            using (var sw = new StreamWriter(filePath, false, enc))
            {
                var writer = new IFCSapfirWriter(sw, options, version);
                writer.WriteFile(filePath);
            }
        }

        private void WriteFile(string filePath)
        {
            // Header must come first because it sets the owner history, context, directions and
            // building IDs that everything else references; the spatial tree must follow before
            // any product, since FindStorey reads _storeys[0].
            WriteHeader(filePath);
            // Each optional block below is entered only when at least one of its options is on;
            // inside, every element type checks its own option again.
            WriteSpatialTree();

            // Structural members
            if (_options.IncludeColumns || _options.IncludeBeams || _options.IncludeMembers)
                WriteFrames();

            // Rebar
            if (_options.IncludeColumnRebar || _options.IncludeBeamRebar)
                WriteReinforcement();

            // Shell elements
            if (_options.IncludeWalls || _options.IncludeSlabs || _options.IncludeFootings)
                WriteShells();

            // Architectural walls (with their doors, windows and openings)
            if (_options.IncludeArchitecturalWalls)
                WriteShellArchWalls();

            // Stairs
            if (_options.IncludeStairs)
                WriteStairs();

            // Runs after all product writers, so each storey's relation lists every product placed
            // in it in one entity.
            WriteContainment();

            // Closes the DATA section opened in WriteHeader, then ends the STEP exchange
            // structure.
            _sw.WriteLine("ENDSEC;");
            _sw.WriteLine("END-ISO-10303-21;");
        }

        // ================================================================
        // Header + units + spatial containers
        // ================================================================
        private void WriteHeader(string filePath)
        {
            // FILE_NAME records only the target file name, falling back to "model.ifc" when the
            // path has none.
            string sourceName = Path.GetFileName(filePath);
            if (string.IsNullOrEmpty(sourceName)) sourceName = "model.ifc";

            string projectName = "Default Project";
            // The project name is the loaded model's file name without its extension; with no
            // model file it stays "Default Project".
            if (!string.IsNullOrEmpty(Myglobals.TheFileName))
                projectName = Path.GetFileNameWithoutExtension(Myglobals.TheFileName);

            // The user name is sanitized for quoting and falls back to "AMS" when empty, e.g. when
            // it is made only of apostrophes.
            string author = Sanitize(Environment.UserName);
            if (string.IsNullOrEmpty(author)) author = "AMS";

            // Local time in invariant format goes into FILE_NAME; UnixTime supplies UTC seconds
            // for the owner history's creation date.
            string stamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            int unixNow = UnixTime();

            // Header records carry no #IDs, so they are written straight to the stream instead of
            // through Ent.
            _sw.WriteLine("ISO-10303-21;");
            _sw.WriteLine("HEADER;");
            _sw.WriteLine("FILE_DESCRIPTION (('ViewDefinition [CoordinationView]'), '2;1');");
            _sw.WriteLine("FILE_NAME ('" + Sanitize(sourceName) + "','" + stamp + "',('" + author + "'),('None'),'" + _version + "','AMS','None');");
            _sw.WriteLine("FILE_SCHEMA (('IFC2X3'));");
            _sw.WriteLine("ENDSEC;");
            _sw.WriteLine();
            // Everything from here until ENDSEC in WriteFile is numbered data.
            _sw.WriteLine("DATA;");

            // Ownership chain: the person and organization form IFCPERSONANDORGANIZATION, which
            // with the application record makes the single IFCOWNERHISTORY referenced throughout
            // the file.
            int person = Ent("IFCPERSON($,'" + author + "','" + author + "',$,$,$,$,$);");
            int organization = Ent("IFCORGANIZATION($,'None',$,$,$);");
            int po = Ent("IFCPERSONANDORGANIZATION(#" + person + ",#" + organization + ",$);");
            int aiOrg = Ent("IFCORGANIZATION($,'Example Software Ltd',$,$,$);");
            int app = Ent("IFCAPPLICATION(#" + aiOrg + ",'" + _version + "','AMS','AMS');");
            _ownerHistory = Ent("IFCOWNERHISTORY(#" + po + ",#" + app + ",$,.ADDED.,$,$,$," + unixNow + ");");

            // _origin3 doubles as the world origin of the context and as the local origin of later
            // sweeps and placements.
            _origin3 = Ent("IFCCARTESIANPOINT((0.,0.,0.));");
            int dirY0 = Ent("IFCDIRECTION((0.,1.,0.));");
            int axisOrigin = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",$,$);");
            // Three-dimensional 'Model' context with precision 1.E-5, world coordinate system at
            // the origin and true north along +Y.
            _bodyContext = Ent("IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-5,#" + axisOrigin + ",#" + dirY0 + ");");

            // A second +Y direction is written here while dirY0 stays with the context; the three
            // axis IDs below seed the direction cache, so later Direction calls with these unit
            // vectors reuse them.
            _dirZ = Ent("IFCDIRECTION((0.,0.,1.));");
            _dirX = Ent("IFCDIRECTION((1.,0.,0.));");
            int dirY = Ent("IFCDIRECTION((0.,1.,0.));");

            _directions["0|0|1"] = _dirZ;
            _directions["1|0|0"] = _dirX;
            _directions["0|1|0"] = dirY;

            // Length is millimetres, matching every coordinate scaled by Mm; area and volume stay
            // in square and cubic metres; plane angles use a degree unit defined through a radian
            // measure.
            int unitLength = Ent("IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);");
            int unitArea = Ent("IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.);");
            int unitVolume = Ent("IFCSIUNIT(*,.VOLUMEUNIT.,$,.CUBIC_METRE.);");
            int dimensionless = Ent("IFCDIMENSIONALEXPONENTS(0,0,0,0,0,0,0);");
            int unitRadian = Ent("IFCSIUNIT(*,.PLANEANGLEUNIT.,$,.RADIAN.);");
            int msmRadian = Ent("IFCMEASUREWITHUNIT(IFCPLANEANGLEMEASURE(1.745E-2),#" + unitRadian + ");");
            int unitDegree = Ent("IFCCONVERSIONBASEDUNIT(#" + dimensionless + ",.PLANEANGLEUNIT.,'DEGREE',#" + msmRadian + ");");
            int unitAssignment = Ent("IFCUNITASSIGNMENT((#" + unitLength + ",#" + unitArea + ",#" + unitVolume + ",#" + unitDegree + "));");

            // The project ties together the owner history, the single representation context and
            // the unit assignment.
            int project = Ent("IFCPROJECT('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(projectName) + "',"
                + "'Description of Default Project',$,$,$,(#" + _bodyContext + "),#" + unitAssignment + ");");

            // Site and building each get their own origin; the building placement is relative to
            // the site's and every storey placement is relative to the building's, all at (0,0,0)
            // with identity axes, so storey-local coordinates equal world coordinates.
            int siteOrigin = Ent("IFCCARTESIANPOINT((0.,0.,0.));");
            int siteAxis = Ent("IFCAXIS2PLACEMENT3D(#" + siteOrigin + ",#" + _dirZ + ",#" + _dirX + ");");
            int siteLocalPlacement = Ent("IFCLOCALPLACEMENT($,#" + siteAxis + ");");
            int site = Ent("IFCSITE('" + IfcGuid() + "',#" + _ownerHistory + ",'Default Site',"
                + "'Description of Default Site',$,#" + siteLocalPlacement + ",$,$,.ELEMENT.,$,$,$,$,$);");

            int buildingOrigin = Ent("IFCCARTESIANPOINT((0.,0.,0.));");
            int buildingAxis = Ent("IFCAXIS2PLACEMENT3D(#" + buildingOrigin + ",#" + _dirZ + ",#" + _dirX + ");");
            _buildingPlacement = Ent("IFCLOCALPLACEMENT(#" + siteLocalPlacement + ",#" + buildingAxis + ");");
            int postalAddress = Ent("IFCPOSTALADDRESS($,$,$,$,('',''),'','','','','');");
            int building = Ent("IFCBUILDING('" + IfcGuid() + "',#" + _ownerHistory + ",'Default Building',"
                + "'Description of Default Building',$,#" + _buildingPlacement + ",$,$,.ELEMENT.,$,$,#" + postalAddress + ");");

            // Two aggregation relations build the project to site and site to building links; the
            // building to storeys link is written in WriteSpatialTree once storey IDs exist.
            Ent("IFCRELAGGREGATES('" + IfcGuid() + "',#" + _ownerHistory + ",'ProjectContainer',"
                + "'ProjectContainer for Sites',#" + project + ",(#" + site + "));");
            Ent("IFCRELAGGREGATES('" + IfcGuid() + "',#" + _ownerHistory + ",'SiteContainer',"
                + "'SiteContainer For Buildings',#" + site + ",(#" + building + "));");

            // Stored last, after the relations that already reference building.
            _buildingId = building;
        }

        private void WriteSpatialTree()
        {
            // Writes the storeys from the bridge's story list and aggregates them under the
            // building; a model without stories gets one "Base" storey at Z = 0.
            int n = 0;
            // A failing story query is treated like a model with no stories.
            try { n = StructuralModelAnalysisBridge.GetStoryCount(); } catch { n = 0; }

            if (n <= 0)
            {
                // No storied model — keep legacy single "Base" storey at Z=0.
                _storeys.Add(WriteStorey("Base", 0.0, 0));
            }
            else
            {
                // The loop runs from 0 to maxIndex inclusive, so a highest index of 3 gives four
                // storeys; blank names become "Base" for index 0 and "Story1", "Story2" and so on
                // after that.
                int maxIndex = StructuralModelAnalysisBridge.GetStoryNumbers();
                for (int i = 0; i <= maxIndex; i++)
                {
                    string name = StructuralModelAnalysisBridge.GetStoryName(i);
                    double level = StructuralModelAnalysisBridge.GetStoryLevel(i);
                    if (string.IsNullOrEmpty(name)) name = (i == 0) ? "Base" : ("Story" + i);
                    // Non-finite levels are set to 0 so FindStorey's comparisons stay defined.
                    if (double.IsNaN(level) || double.IsInfinity(level)) level = 0.0;
                    _storeys.Add(WriteStorey(name, level, i));
                }
            }

            // Keeps _storeys non-empty, for example when GetStoryNumbers returns a negative value
            // and the loop never runs; every fallback to _storeys[0] relies on this.
            if (_storeys.Count == 0)
                _storeys.Add(WriteStorey("Base", 0.0, 0));

            // Multi-storey containment — AddContained() buckets each product by
            // its Z-elevation into the matching IfcBuildingStorey.
            var storeyIds = new List<int>(_storeys.Count);
            // Storey IDs are gathered in creation order for the single building aggregation
            // relation.
            for (int i = 0; i < _storeys.Count; i++) storeyIds.Add(_storeys[i].Id);
            Ent("IFCRELAGGREGATES('" + IfcGuid() + "',#" + _ownerHistory + ",'BuildingContainer',"
                + "'BuildingContainer for BuildingStories',#" + _buildingId + ",(" + JoinRefs(storeyIds) + "));");
        }

        private StoreyRec WriteStorey(string name, double elevM, int legacyIndex)
        {
            // legacyIndex only supplies a default name here.
            if (string.IsNullOrEmpty(name)) name = (legacyIndex == 0) ? "Base" : ("Story" + legacyIndex);
            int origin = Point3(0.0, 0.0, 0.0); // storey local origin at building origin
            // Identity axes: local Z up, local X along world X.
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + origin + ",#" + _dirZ + ",#" + _dirX + ");");
            int placementId = Ent("IFCLOCALPLACEMENT(#" + _buildingPlacement + ",#" + axis + ");");
            // The written Elevation is always 0.; the real level stays only in the returned record
            // for FindStorey.
            int id = Ent("IFCBUILDINGSTOREY('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',"
                + "'Description of Default Building Storey',$,#" + placementId + ",$,$,.ELEMENT.,0.);");
            return new StoreyRec { Id = id, PlacementId = placementId, ElevationM = elevM, Name = name };
        }

        // ================================================================
        // Frames — IfcColumn / IfcBeam / IfcMember
        // ================================================================
        private void WriteFrames()
        {
            // Frame indices are 1-based up to GetFrameCount; each frame becomes a column, beam or
            // member brep built from its section profile, extruded along the frame axis from its
            // adjusted start point.
            int count = StructuralModelAnalysisBridge.GetFrameCount();

            for (int frameIndex = 1; frameIndex <= count; frameIndex++)
            {
                // With SelectedOnly, only frames whose selected flag is exactly 1 are exported.
                if (_options.SelectedOnly && (StructuralModelAnalysisBridge.GetFrameSelected(frameIndex) != 1))
                    continue;

                int frameType = StructuralModelAnalysisBridge.GetFrameType(frameIndex); // 1=Beam, 2=Column, 3=Brace
                string ifcProduct;
                // Types 2 and 3 map to columns and members; every other type, 1 included, is
                // exported as a beam, and each kind is dropped when its option is off.
                if (frameType == 2)
                {
                    if (!_options.IncludeColumns) continue;
                    ifcProduct = "IFCCOLUMN";
                }
                else if (frameType == 3)
                {
                    if (!_options.IncludeMembers) continue;
                    ifcProduct = "IFCMEMBER";
                }
                else
                {
                    if (!_options.IncludeBeams) continue;
                    ifcProduct = "IFCBEAM";
                }

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                // Frames missing either end joint are skipped.
                if (j1 <= 0 || j2 <= 0) continue;

                int sectionIndex = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
                // The boolean result is not checked; whatever sec holds is passed on to the depth
                // and profile lookups.
                SectionStoreAccess.TryGetSection(sectionIndex, out StructuralSection sec);

                ResolveFrameStart(frameIndex, frameType, j1, sec, out double x0, out double y0, out double z0);

                // The bridge length is used first; when it is below MinSizeM the straight
                // joint-to-joint distance replaces it.
                double length = StructuralModelAnalysisBridge.GetFrameLength(frameIndex);
                if (length < MinSizeM)
                {
                    double dx = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
                    double dy = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
                    double dz = StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1);
                    length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
                // With top placement, columns are shortened by AmsDraw's top offset; a frame that
                // ends up shorter than MinSizeM is dropped.
                if (frameType == 2 && _options.ColumnPlacementTop)
                    length -= AmsDraw.GetColumnDZ_Top(frameIndex);
                if (length < MinSizeM)
                {
                    continue;
                }

                ResolveFrameAxes(frameIndex, frameType, j1, j2, out int axisDir, out int refDir);

                // Profile name and tessellated outline both come from the section, in the profile
                // mapping's units.
                string name = IFCSectionProfileMapping.ProfileName(sec, sectionIndex);
                List<IFCSectionProfileMapping.ProfileSolid2D> tess = IFCSectionProfileMapping.Tessellate(sec);

                // Only the extrusion depth is converted to millimetres here; the start point stays
                // in metres and WriteBrepProduct scales it. A 3.2 m column becomes a 3200 mm
                // extrusion along axisDir from its start.
                WriteBrepProduct(ifcProduct, name, x0, y0, z0, axisDir, refDir, tess, length * Mm);
            }
        }

        private void ResolveFrameStart(int frameIndex, int frameType, int j1, StructuralSection sec, out double x0, out double y0, out double z0)
        {
            // Start point is the first joint plus the frame's start offsets.
            x0 = StructuralModelAnalysisBridge.GetX(j1);
            y0 = StructuralModelAnalysisBridge.GetY(j1);
            z0 = StructuralModelAnalysisBridge.GetZ(j1);

            x0 += StructuralModelAnalysisBridge.GetFrameDeltaX1(frameIndex);
            y0 += StructuralModelAnalysisBridge.GetFrameDeltaY1(frameIndex);
            z0 += StructuralModelAnalysisBridge.GetFrameDeltaZ1(frameIndex);

            // Beams (type 1) are lowered by half the section depth when placed from the top or
            // when beam rebar is exported: a 0.6 m beam whose start is at z = 3.0 starts at 2.7; a
            // depth of zero leaves it unchanged.
            if (frameType == 1 && (_options.BeamPlacementTop || _options.IncludeBeamRebar))
            {
                double depth = ResolveSectionDepthM(sec);
                if (depth > MinSizeM)
                    z0 -= depth * 0.5;
            }
        }

        private static double ResolveSectionDepthM(StructuralSection sec)
        {
            // Returns the first dimension above MinSizeM in the fixed order Depth, Height, draft
            // Depth, draft Height, D, HT; a null section or no usable value gives 0.
            if (sec == null) return 0.0;

            var draft = sec.Draft;
            double draftDepth = draft != null ? draft.Depth : 0.0;
            double draftHeight = draft != null ? draft.Height : 0.0;
            if (sec.Depth > MinSizeM) return sec.Depth;
            if (sec.Height > MinSizeM) return sec.Height;
            if (draftDepth > MinSizeM) return draftDepth;
            if (draftHeight > MinSizeM) return draftHeight;
            if (sec.D > MinSizeM) return sec.D;
            if (sec.HT > MinSizeM) return sec.HT;
            return 0.0;
        }

        // Local z = frame axis; local x = reference axis.
        private void ResolveFrameAxes(int frameIndex, int frameType, int j1, int j2, out int axisDir, out int refDir)
        {
            // Axis 1 is the end-minus-start components of the frame's local axis 1, each clamped
            // to [-1, 1]; it becomes the extrusion direction.
            double ax = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 1) - StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 1));
            double ay = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 1) - StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 1));
            double az = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 1) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 1));

            // A squared length below 1e-12, i.e. a magnitude below 1e-6, means no local axis is
            // available, so the raw joint-to-joint vector is used instead; Direction normalizes
            // it.
            if (ax * ax + ay * ay + az * az < 1e-12)
            {
                ax = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
                ay = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
                az = StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1);
            }

            // The reference vector is built from local axis 3 with the subtraction start minus
            // end, the reverse of the order used for axis 1.
            double rx = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 3) - StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 3));
            double ry = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 3) - StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 3));
            double rz = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 3) - StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 3));

            // Direction normalizes and caches, so frames sharing an axis reuse one IFCDIRECTION.
            axisDir = Direction(ax, ay, az);

            // Without a usable axis 3, columns derive the reference from their rotate angle alone,
            // while other frames take a perpendicular to their axis rotated by that angle.
            if (rx * rx + ry * ry + rz * rz < 1e-12)
            {
                if (frameType == 2)
                    refDir = ColumnRefDirection(StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex));
                else
                    refDir = PerpRefDirection(ax, ay, az, StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex));
            }
            else
            {
                refDir = Direction(rx, ry, rz);
            }
        }

        private static double ClampDir(double val)
        {
            // Limits one component to [-1, 1] before normalization; e.g. (2, 0, 0) becomes (1, 0,
            // 0), while (2, 1, 0) becomes (1, 1, 0).
            if (val > 1.0) return 1.0;
            if (val < -1.0) return -1.0;
            return val;
        }

        // ================================================================
        // Shells — IfcWall / IfcSlab / IfcFooting
        // ================================================================
        private void WriteShells()
        {
            // Shell indices are 1-based up to GetShellCount; types 1, 2 and 4 go to the slab, wall
            // and footing writers, each gated by its option, and all other types are skipped.
            int count = StructuralModelAnalysisBridge.GetShellCount();

            for (int shellIndex = 1; shellIndex <= count; shellIndex++)
            {
                // With SelectedOnly, only shells whose selected flag is exactly 1 are exported.
                if (_options.SelectedOnly && (StructuralModelAnalysisBridge.GetShellSelected(shellIndex) != 1))
                    continue;

                int shellType = StructuralModelAnalysisBridge.GetShellType(shellIndex); // 1=Floor,2=Wall,4=Footing
                if (shellType == 1)
                {
                    if (_options.IncludeSlabs) WriteSlabShell(shellIndex);
                }
                else if (shellType == 2)
                {
                    if (_options.IncludeWalls) WriteWallShell(shellIndex);
                }
                else if (shellType == 4)
                {
                    if (_options.IncludeFootings) WriteFootingShell(shellIndex);
                }
            }
        }

        private void WriteWallShell(int shellIndex)
        {
            // A wall needs at least two joints and a positive thickness from its wall section, or
            // nothing is written.
            var pts = CollectShellPoints(shellIndex);
            if (pts.Count < 2) return;

            int sectionIndex = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            double thicknessM = ResolveWallThicknessM(sectionIndex);
            if (thicknessM < MinSizeM) return;

            int matIndex = 0;
            string label = "Wall" + shellIndex;
            // When the wall store has the section, it supplies the material index and label; the
            // entity name always stays "Wall" plus the shell index.
            if (WallStoreAccess.TryGetWall(sectionIndex, out var wall) && wall != null)
            {
                matIndex = wall.MaterialIndex;
                if (!string.IsNullOrEmpty(wall.Name)) label = wall.Name;
            }

            // Fails when the base edge or the height collapses below MinSizeM, e.g. four joints
            // all at one Z give zero height.
            if (!TryBuildWallGeometry(pts, out var geo) || geo.LengthM < MinSizeM || geo.HeightM < MinSizeM)
                return;

            // Placed at the midpoint of the base edge found by TryBuildWallGeometry, with local X
            // along the wall's plan direction.
            WriteWallProduct("IFCWALL", "Wall" + shellIndex, label, sectionIndex,
                geo.MidX, geo.MidY, geo.MidZ, geo.DirX, geo.DirY,
                geo.LengthM, geo.HeightM, thicknessM, matIndex);
        }

        // Architectural walls from architectural shells.
        private void WriteShellArchWalls()
        {
            // Architectural shells are read 1-based up to ShellArch.Number; each is exported as an
            // extruded wall, followed by its hosted doors, windows and openings.
            int n = ShellArch.Number;
            for (int shellIndex = 1; shellIndex <= n; shellIndex++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(shellIndex, out var sh) || sh == null)
                    continue;
                // With SelectedOnly, only shells whose selected flag is 1 are exported, and a
                // shell is exported only when its Visible value is 0.
                if (_options.SelectedOnly && sh.Selected != 1) continue;
                if (sh.Visible != 0) continue;

                // Either geometry helper can reject a shell, which then produces no wall and no
                // fills.
                if (!IFCArchExtrasGeometry.TryBuildArchWallAxis(sh, out var axis))
                    continue;
                if (!IFCArchExtrasGeometry.TryResolveArchWallThickness(sh, out double thicknessM, out int matIndex))
                    continue;

                int sectionIndex = sh.SectionIndex;
                string label = "ArchWall" + shellIndex;
                // The arch wall section's name, when present, becomes the profile name; the entity
                // name stays "ArchWall" plus the index.
                if (ArchWallStoreAccess.TryGetArchWall(sectionIndex, out var awsec) && awsec != null
                    && !string.IsNullOrEmpty(awsec.Name))
                    label = awsec.Name;

                int placementId;
                int prod = WriteArchWallProduct("IFCWALL", "ArchWall" + shellIndex, label,
                    axis.MidX, axis.MidY, axis.MidZ, axis.DirX, axis.DirY,
                    axis.LengthM, axis.HeightM, thicknessM, out placementId);

                // Fills are written only when at least one of the door, window or opening options
                // is on.
                if (_options.IncludeDoors || _options.IncludeWindows || _options.IncludeOpenings)
                    WriteArchOpeningsForWall(shellIndex, prod, placementId, axis, thicknessM);
            }
        }

        private int WriteArchWallProduct(string ifcType, string name, string label,
            double midX, double midY, double midZ, double dirX, double dirY,
            double lengthM, double heightM, double thicknessM, out int placementId)
        {
            // Assign to storey by wall mid Z.
            StoreyRec storey = FindStorey(midZ);
            // Falls back to the first storey when the chosen record has no placement.
            if (storey.PlacementId <= 0) storey = _storeys[0];

            // Placement at the wall mid point in millimetres, with local Z up and local X along
            // the wall's plan direction.
            int location = Point3(midX * Mm, midY * Mm, midZ * Mm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + location + ",#" + _dirZ + ",#" + Direction(dirX, dirY, 0.0) + ");");
            placementId = Ent("IFCLOCALPLACEMENT(#" + storey.PlacementId + ",#" + axis + ");");

            // Rectangle profile with XDim = length and YDim = thickness, extruded up by height; a
            // 5 m by 0.2 m wall 3 m high gives a 5000 by 200 profile extruded 3000.
            int profile = Ent("IFCRECTANGLEPROFILEDEF(.AREA.,'" + Sanitize(label) + "',$, "
                + Num(lengthM * Mm) + "," + Num(thicknessM * Mm) + ");");
            int sweepAxis = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            int solid = Ent("IFCEXTRUDEDAREASOLID(#" + profile + ",#" + sweepAxis + ",#" + _dirZ + "," + Num(heightM * Mm) + ");");
            int shapeRep = Ent("IFCSHAPEREPRESENTATION(#" + _bodyContext + ",'Body','SweptSolid',(#" + solid + "));");
            int prodShape = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shapeRep + "));");

            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',"
                + "'Description of Object',$,#" + placementId + ",#" + prodShape + ",$);");
            // Registers the wall for its storey's containment relation.
            AddContained(storey.Id, product);
            return product;
        }

        // ================================================================
        // Doors / windows / openings hosted by architectural walls
        // ================================================================
        private void WriteArchOpeningsForWall(int wallIndex, int wallProductId, int wallPlacementId,
            IFCArchExtrasGeometry.ArchWallAxis axis, double thicknessM)
        {
            // For each opening collected for this wall, clamps it to the wall's extents, converts
            // its along-axis centre to a world point at sill height, and writes it as a door,
            // window or proxy placed directly in its storey.
            List<ArchOpeningSupport.OpeningRect> openings = ArchOpeningSupport.CollectOpenings(wallIndex);
            for (int i = 0; i < openings.Count; i++)
            {
                var op = openings[i];
                if (_options.SelectedOnly && !IFCArchExtrasGeometry.IsOpeningSelected(op)) continue;
                // Openings are skipped unless selected (with SelectedOnly) and hosted by this same
                // wall index.
                if (!IFCArchExtrasGeometry.OpeningHostIsWall(op, wallIndex)) continue;

                IFCArchExtrasGeometry.OpeningLocalCentre(axis, op, out double centreAlong, out double centreZ,
                    out double widthM, out double heightM);
                // Openings with no width or height, or a wall with no thickness, yield nothing.
                if (widthM < MinSizeM || heightM < MinSizeM || thicknessM < MinSizeM) continue;

                // Keep the opening inside the wall length.
                double halfLen = axis.LengthM * 0.5;
                // Shifts the centre so the opening fits the wall: on a 4 m wall (halfLen 2), a 1 m
                // opening centred at 1.8 would reach 2.3, so its centre moves to 1.5.
                double along = centreAlong;
                double halfWidth = widthM * 0.5;
                if (along - halfWidth < -halfLen) along = -halfLen + halfWidth;
                if (along + halfWidth > halfLen) along = halfLen - halfWidth;
                // Runs after the shifts, so an opening wider than the wall less 0.1 mm is narrowed
                // to that width and centred: 4.5 m on a 4 m wall becomes 3.9999 m at 0.
                if (widthM > axis.LengthM - 0.0001)
                {
                    widthM = Math.Max(axis.LengthM - 0.0001, MinSizeM);
                    along = 0.0;
                }

                // Keep the opening inside the wall height.
                double sill = centreZ - 0.5 * heightM;
                // Sill clamps to the wall base and height to the wall top: centre 1.0 with height
                // 2.4 gives a sill of -0.2, raised to 0; in a 2.2 m wall the height then drops to
                // 2.2.
                if (sill < 0.0) sill = 0.0;
                if (sill + heightM > axis.HeightM) heightM = Math.Max(axis.HeightM - sill, MinSizeM);

                // Converts the centre-relative position into a distance from the wall start (X1,
                // Y1) along the unit plan direction; Z is the wall base plus the sill.
                double fromStart = along + halfLen;
                double xM = axis.X1 + axis.DirX * fromStart;
                double yM = axis.Y1 + axis.DirY * fromStart;
                double zM = axis.ZBase + sill;

                // Doors take precedence, windows are anything neither door nor void, and voids
                // become proxies; a door with IncludeDoors off is skipped, not exported as
                // something else.
                bool asDoor = op.IsDoor && _options.IncludeDoors;
                bool asWindow = !op.IsDoor && !op.IsVoid && _options.IncludeWindows;
                bool asOpening = op.IsVoid && _options.IncludeOpenings;
                if (!asDoor && !asWindow && !asOpening) continue;

                if (asDoor)
                {
                    // Door depth is the leaf thickness with a 0.04 m minimum, so a 0.03 m leaf
                    // becomes 40 mm.
                    double leafMm = Math.Max(op.LeafThickness, 0.04) * Mm;
                    WriteWorldFillProduct("IFCDOOR", IFCArchExtrasGeometry.FillName(op), xM, yM, zM,
                        axis.DirX, axis.DirY, widthM * Mm, leafMm, heightM * Mm);
                }
                else if (asWindow)
                {
                    // Window depth is the frame thickness, or 0.05 m when it is not positive, with
                    // a 0.04 m minimum, giving 50 mm by default.
                    double frameMm = Math.Max(op.FrameThickness > 0.0 ? op.FrameThickness : 0.05, 0.04) * Mm;
                    WriteWorldFillProduct("IFCWINDOW", IFCArchExtrasGeometry.FillName(op), xM, yM, zM,
                        axis.DirX, axis.DirY, widthM * Mm, frameMm, heightM * Mm);
                }
                else if (asOpening)
                {
                    // Plain openings become proxies as deep as the full wall thickness.
                    WriteWorldFillProduct("IFCBUILDINGELEMENTPROXY", IFCArchExtrasGeometry.OpeningName(op), xM, yM, zM,
                        axis.DirX, axis.DirY, widthM * Mm, thicknessM * Mm, heightM * Mm);
                }
            }
        }

        private int WriteRelativePlacement(int parentPlacementId, double xMm, double yMm, double zMm, int axisDirId, int refDirId)
        {
            // Writes a placement at a millimetre offset relative to parentPlacementId, with
            // caller-supplied direction IDs.
            int location = Point3(xMm, yMm, zMm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + location + ",#" + axisDirId + ",#" + refDirId + ");");
            return Ent("IFCLOCALPLACEMENT(#" + parentPlacementId + ",#" + axis + ");");
        }

        private int WriteOpeningSweptShape(double widthMm, double depthMm, double heightMm)
        {
            // Each dimension is raised to at least 1 mm so the profile and extrusion never
            // degenerate.
            if (widthMm < 1.0) widthMm = 1.0;
            if (depthMm < 1.0) depthMm = 1.0;
            if (heightMm < 1.0) heightMm = 1.0;

            // Rectangle of width by depth, extruded up along local Z by the height.
            int profile = Ent("IFCRECTANGLEPROFILEDEF(.AREA.,$,$," + Num(widthMm) + "," + Num(depthMm) + ");");
            int sweepAxis = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            int solid = Ent("IFCEXTRUDEDAREASOLID(#" + profile + ",#" + sweepAxis + ",#" + _dirZ + "," + Num(heightMm) + ");");
            int shapeRep = Ent("IFCSHAPEREPRESENTATION(#" + _bodyContext + ",'Body','SweptSolid',(#" + solid + "));");
            return Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shapeRep + "));");
        }

        private int WriteWorldFillProduct(string ifcType, string name, double xM, double yM, double zM,
            double dirX, double dirY, double widthMm, double depthMm, double heightMm)
        {
            // Same 1 mm floor as in WriteOpeningSweptShape, applied here so the door and window
            // overall sizes in the attributes match the geometry.
            if (widthMm < 1.0) widthMm = 1.0;
            if (depthMm < 1.0) depthMm = 1.0;
            if (heightMm < 1.0) heightMm = 1.0;

            // The storey is chosen from the sill Z, so the fill lands in the storey of its bottom.
            StoreyRec storey = FindStorey(zM);
            if (storey.PlacementId <= 0) storey = _storeys[0];

            int location = Point3(xM * Mm, yM * Mm, zM * Mm);
            // Local X follows the host wall's plan direction, so the width runs along the wall.
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + location + ",#" + _dirZ + ",#" + Direction(dirX, dirY, 0.0) + ");");
            int placementId = Ent("IFCLOCALPLACEMENT(#" + storey.PlacementId + ",#" + axis + ");");

            int prodShape = WriteOpeningSweptShape(widthMm, depthMm, heightMm);

            string extra;
            // The trailing attributes depend on the entity: doors and windows get an empty Tag
            // plus overall height and width in millimetres, the proxy gets empty Tag and
            // CompositionType, and any other type only an empty Tag.
            if (ifcType == "IFCDOOR" || ifcType == "IFCWINDOW")
                extra = ",$," + Num(heightMm) + "," + Num(widthMm); // OverallHeight, OverallWidth
            else if (ifcType == "IFCBUILDINGELEMENTPROXY")
                extra = ",$,$"; // Tag, CompositionType
            else
                extra = ",$";

            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',"
                + "'Description of Object',$,#" + placementId + ",#" + prodShape + extra + ");");
            AddContained(storey.Id, product);
            return product;
        }

        // ================================================================
        // Stairs — IfcStair (surface stair, 3D Brep)
        // ================================================================
        private void WriteStairs()
        {
            // Surface stair geometry is rebuilt first; an exception there is swallowed and export
            // goes on with whatever faces the stair store yields.
            try { AmsDraw.MakeAllSurfaceStairs(); } catch { }

            // Stair indices are 1-based up to Stair.Number; each stair is exported only when its
            // Visible value is 0 and, with SelectedOnly, when its selected flag is 1.
            for (int stairIndex = 1; stairIndex <= Stair.Number; stairIndex++)
            {
                if (!StairStoreAccess.TryGetStair(stairIndex, out var st) || st == null)
                    continue;
                if (st.Visible != 0) continue;
                if (_options.SelectedOnly && st.Selected != 1) continue;

                // Faces are world-coordinate polygons in metres; a stair without faces is skipped.
                var facesM = IFCArchExtrasGeometry.CollectStairFaces(stairIndex);
                if (facesM == null || facesM.Count == 0)
                    continue;

                // Place under the storey of the lowest face Z.
                double zMeters = facesM[0][0].Z;
                // Scans every vertex of every face for the lowest Z, which picks the storey.
                for (int f = 0; f < facesM.Count; f++)
                    for (int k = 0; k < facesM[f].Count; k++)
                        if (facesM[f][k].Z < zMeters) zMeters = facesM[f][k].Z;

                string label = string.IsNullOrEmpty(st.Name) ? ("Stair" + stairIndex) : st.Name;
                // ",.NOTDEFINED." fills the stair's ShapeType after the empty Tag.
                WriteWorldBrepProduct("IFCSTAIR", label, zMeters, facesM, ",.NOTDEFINED.");
            }
        }

        // Brep product with faces already in meters (world origin).
        private int WriteWorldBrepProduct(string ifcType, string name, double zMeters,
            List<List<IFCArchExtrasGeometry.Vec3>> facesM, string extraAttributes)
        {
            // The storey comes from the lowest Z, but the geometry is not shifted by it.
            StoreyRec storey = FindStorey(zMeters);
            if (storey.PlacementId <= 0) storey = _storeys[0];

            // Identity placement at the storey origin, which coincides with the building and world
            // origin, so face vertices converted to millimetres keep their world positions.
            int originAx = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            int placementId = Ent("IFCLOCALPLACEMENT(#" + storey.PlacementId + ",#" + originAx + ");");

            int brep = WriteWorldFacetedBrep(facesM);
            int shapeRep = Ent("IFCSHAPEREPRESENTATION(#" + _bodyContext + ",'Body','Brep',(#" + brep + "));");
            int prodShape = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shapeRep + "));");

            // A null suffix adds nothing after the empty Tag.
            string extra = extraAttributes ?? "";
            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',"
                + "'Description of Object',$,#" + placementId + ",#" + prodShape + ",$" + extra + ");");
            AddContained(storey.Id, product);
            return product;
        }

        // Faceted Brep whose vertices are already in meters (world origin).
        private int WriteWorldFacetedBrep(List<List<IFCArchExtrasGeometry.Vec3>> facesM)
        {
            // Each face with at least three vertices becomes one planar face over new points
            // scaled to millimetres; no points are shared between faces.
            var faceIds = new List<int>();
            if (facesM != null)
            {
                for (int f = 0; f < facesM.Count; f++)
                {
                    var pts = facesM[f];
                    if (pts == null || pts.Count < 3) continue;
                    var loop = new List<int>(pts.Count);
                    for (int k = 0; k < pts.Count; k++)
                        loop.Add(Point3(pts[k].X * Mm, pts[k].Y * Mm, pts[k].Z * Mm));
                    faceIds.Add(WritePlanarFace(loop));
                }
            }

            // With no usable face, a 10 by 10 rectangle extruded 10 mm keeps the closed shell from
            // being empty.
            if (faceIds.Count == 0)
            {
                var fb = IFCSectionProfileMapping.TessellateRectangle(10.0, 10.0);
                AddPrismFaces(faceIds, fb[0].Outer, 10.0);
            }

            int shell = Ent("IFCCLOSEDSHELL((" + JoinRefs(faceIds) + "));");
            return Ent("IFCFACETEDBREP(#" + shell + ");");
        }

        private void WriteWallProduct(string ifcType, string name, string label, int sectionIndex,
            double midX, double midY, double midZ, double dirX, double dirY,
            double lengthM, double heightM, double thicknessM, int matIndex)
        {
            // Convenience overload that discards the placement ID.
            int placementId;
            WriteWallProduct(ifcType, name, label, sectionIndex, midX, midY, midZ, dirX, dirY,
                lengthM, heightM, thicknessM, matIndex, out placementId);
        }

        private int WriteWallProduct(string ifcType, string name, string label, int sectionIndex,
            double midX, double midY, double midZ, double dirX, double dirY,
            double lengthM, double heightM, double thicknessM, int matIndex, out int placementId)
        {
            // Structural walls become a faceted brep: a length by thickness rectangle in
            // millimetres, extruded up by the height. A 6 m by 0.25 m wall 3 m high gives a 6000
            // by 250 outline extruded 3000, placed at the base-edge midpoint with local X along
            // the wall.
            var tess = IFCSectionProfileMapping.TessellateRectangle(lengthM * Mm, thicknessM * Mm);
            return WriteBrepProduct(ifcType, name, midX, midY, midZ, _dirZ, Direction(dirX, dirY, 0.0), tess, heightM * Mm, out placementId);
        }

        private void WriteSlabShell(int shellIndex)
        {
            // A slab needs three joints and a positive thickness from its slab section.
            var pts = CollectShellPoints(shellIndex);
            if (pts.Count < 3) return;

            int sectionIndex = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            double thicknessM = ResolveSlabThicknessM(sectionIndex, out int matIndex);
            if (thicknessM < MinSizeM) return;

            string label = "Slab" + shellIndex;
            string name = label;
            if (SlabStoreAccess.TryGetSlab(sectionIndex, out var slab) && slab != null && !string.IsNullOrEmpty(slab.Name))
                name = slab.Name;

            // Duplicate plan positions are dropped; fewer than three distinct points give no slab.
            var outline = UniquePlanPoints(pts);
            if (outline.Count < 3) return;

            // The first remaining point becomes the local origin, and its Z alone sets the slab
            // level.
            double x0 = outline[0].X;
            double y0 = outline[0].Y;
            double z0 = outline[0].Z;
            // With top placement the slab hangs below the joints: a 0.2 m slab at Z = 3.0 spans
            // 2.8 to 3.0; otherwise it spans 3.0 to 3.2.
            if (_options.FloorPlacementTop)
                z0 -= thicknessM;

            int id = WriteHorizontalBrep("IFCSLAB", label, outline, x0, y0, z0, thicknessM);
        }

        private void WriteFootingShell(int shellIndex)
        {
            // Same flow as WriteSlabShell, using the footing section and the footing top-placement
            // option.
            var pts = CollectShellPoints(shellIndex);
            if (pts.Count < 3) return;

            int sectionIndex = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            double thicknessM = ResolveFootingThicknessM(sectionIndex, out int matIndex);
            if (thicknessM < MinSizeM) return;

            string label = "Footing" + shellIndex;
            string name = label;
            if (FootingStoreAccess.TryGetFooting(sectionIndex, out var footing) && footing != null && !string.IsNullOrEmpty(footing.Name))
                name = footing.Name;

            var outline = UniquePlanPoints(pts);
            if (outline.Count < 3) return;

            double x0 = outline[0].X;
            double y0 = outline[0].Y;
            double z0 = outline[0].Z;
            // With top placement the footing's top face sits at the joints, since the extrusion
            // runs upward from the lowered origin.
            if (_options.FootingPlacementTop)
                z0 -= thicknessM;

            int id = WriteHorizontalBrep("IFCFOOTING", label, outline, x0, y0, z0, thicknessM);
        }

        // ================================================================
        // Faceted Brep makers
        // ================================================================
        private int WriteHorizontalBrep(string ifcType, string name,
            List<Vec3> outline, double x0, double y0, double z0, double thicknessM)
        {
            // Shifts the outline so its first point is (0, 0) and scales to millimetres: points
            // (2, 3) and (7, 3) with origin (2, 3) become (0, 0) and (5000, 0).
            var localProfile = new List<IFCSectionProfileMapping.ProfilePoint>();
            for (int i = 0; i < outline.Count; i++)
                localProfile.Add(new IFCSectionProfileMapping.ProfilePoint(
                    (outline[i].X - x0) * Mm,
                    (outline[i].Y - y0) * Mm));

            var tess = IFCSectionProfileMapping.TessellateOutline(localProfile);
            // The placement puts the local origin back at (x0, y0, z0) with world-aligned axes,
            // and the outline is extruded up by the thickness.
            return WriteBrepProduct(ifcType, name, x0, y0, z0, _dirZ, _dirX, tess, thicknessM * Mm);
        }

        private int WriteBrepProduct(string ifcType, string name,
            double xM, double yM, double zM,
            int axisDirId, int refDirId,
            List<IFCSectionProfileMapping.ProfileSolid2D> tess, double depthMm)
        {
            // Convenience overload that discards the placement ID.
            int placementId;
            return WriteBrepProduct(ifcType, name, xM, yM, zM, axisDirId, refDirId, tess, depthMm, out placementId);
        }

        private int WriteBrepProduct(string ifcType, string name,
            double xM, double yM, double zM,
            int axisDirId, int refDirId,
            List<IFCSectionProfileMapping.ProfileSolid2D> tess, double depthMm,
            out int placementId)
        {
            // The storey is chosen by the placement point's Z: the start joint for frames, the
            // possibly lowered origin for slabs and footings, the base-edge midpoint for walls.
            StoreyRec storey = FindStorey(zM);
            if (storey.PlacementId <= 0) storey = _storeys[0];

            // xM, yM and zM are metres; only here are they scaled to the file's millimetres.
            int location = Point3(xM * Mm, yM * Mm, zM * Mm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + location + ",#" + axisDirId + ",#" + refDirId + ");");
            placementId = Ent("IFCLOCALPLACEMENT(#" + storey.PlacementId + ",#" + axis + ");");

            int brep = WriteFacetedBrep(tess, depthMm);
            int shapeRep = Ent("IFCSHAPEREPRESENTATION(#" + _bodyContext + ",'Body','Brep',(#" + brep + "));");
            int prodShape = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shapeRep + "));");

            // Slabs and footings take one more trailing attribute, an empty PredefinedType, after
            // the empty Tag written for every type.
            string extraAttrs = "";
            if (ifcType == "IFCSLAB" || ifcType == "IFCFOOTING")
                extraAttrs = ",$"; // PredefinedType

            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',"
                + "'Description of Object',$,#" + placementId + ",#" + prodShape + ",$" + extraAttrs + ");");
            AddContained(storey.Id, product);

            return product;
        }

        private int WriteFacetedBrep(List<IFCSectionProfileMapping.ProfileSolid2D> solids, double depthMm)
        {
            // Null or empty input is replaced by a 10 by 10 rectangle, and depth is raised to at
            // least 1 mm.
            if (solids == null || solids.Count == 0)
                solids = IFCSectionProfileMapping.TessellateRectangle(10.0, 10.0);
            if (depthMm < 1.0) depthMm = 1.0;

            var faceIds = new List<int>();
            for (int i = 0; i < solids.Count; i++)
            {
                var solid = solids[i];
                if (solid == null || solid.Outer == null || solid.Outer.Count < 3)
                    continue;

                // An inner ring with exactly as many points as the outer one makes a hollow tube;
                // otherwise the inner ring is not used and a solid prism is built.
                if (solid.Inner != null && solid.Inner.Count == solid.Outer.Count)
                    AddTubeFaces(faceIds, solid.Outer, solid.Inner, depthMm);
                else
                    AddPrismFaces(faceIds, solid.Outer, depthMm);
            }

            if (faceIds.Count == 0)
            {
                // Safety: minimal solid so the shell is never empty.
                var fb = IFCSectionProfileMapping.TessellateRectangle(10.0, 10.0);
                // Fallback solid so the closed shell never has an empty face list.
                AddPrismFaces(faceIds, fb[0].Outer, depthMm);
            }

            int shell = Ent("IFCCLOSEDSHELL((" + JoinRefs(faceIds) + "));");
            return Ent("IFCFACETEDBREP(#" + shell + ");");
        }

        // Solid prism (closed 2D profile): bottom cap + top cap + side quads.
        private void AddPrismFaces(List<int> faces, List<IFCSectionProfileMapping.ProfilePoint> ring, double depthMm)
        {
            // A ring of N points yields 2N points and N + 2 faces, so a rectangle gives 8 points
            // and 6 faces.
            int N = ring.Count;
            int[] b = new int[N];
            int[] t = new int[N];
            for (int i = 0; i < N; i++)
            {
                b[i] = Point3(ring[i].X, ring[i].Y, 0.0);
                t[i] = Point3(ring[i].X, ring[i].Y, depthMm);
            }

            var bot = new List<int>(N);
            var top = new List<int>(N);
            // The bottom loop is reversed and the top kept, so for a counter-clockwise profile the
            // bottom faces down and the top up.
            for (int i = N - 1; i >= 0; i--) bot.Add(b[i]);
            for (int i = 0; i < N; i++) top.Add(t[i]);

            faces.Add(WritePlanarFace(bot));
            faces.Add(WritePlanarFace(top));
            for (int i = 0; i < N; i++)
            {
                // Side quads run b[i], b[i2], t[i2], t[i], wrapping from the last vertex back to
                // the first.
                int i2 = (i + 1) % N;
                faces.Add(WritePlanarFace(new List<int> { b[i], b[i2], t[i2], t[i] }));
            }
        }

        // Hollow solid (outer+inner ring): caps built as ring quads.
        private void AddTubeFaces(List<int> faces,
            List<IFCSectionProfileMapping.ProfilePoint> outer,
            List<IFCSectionProfileMapping.ProfilePoint> inner, double depthMm)
        {
            // Vertex i of the outer ring is paired with vertex i of the inner ring, so both rings
            // need matching order; each segment gives four quads, e.g. 16 faces for a four-point
            // hollow box.
            int N = outer.Count;
            int[] bo = new int[N], to_ = new int[N], bi = new int[N], ti = new int[N];
            for (int i = 0; i < N; i++)
            {
                bo[i] = Point3(outer[i].X, outer[i].Y, 0.0);
                to_[i] = Point3(outer[i].X, outer[i].Y, depthMm);
                bi[i] = Point3(inner[i].X, inner[i].Y, 0.0);
                ti[i] = Point3(inner[i].X, inner[i].Y, depthMm);
            }

            for (int i = 0; i < N; i++)
            {
                int i2 = (i + 1) % N;
                faces.Add(WritePlanarFace(new List<int> { bo[i], bo[i2], to_[i2], to_[i] }));      // outer
                faces.Add(WritePlanarFace(new List<int> { bi[i2], bi[i], ti[i], ti[i2] }));        // inner (reversed)
                faces.Add(WritePlanarFace(new List<int> { bo[i], bi[i], bi[i2], bo[i2] }));        // bottom ring
                faces.Add(WritePlanarFace(new List<int> { to_[i], to_[i2], ti[i2], ti[i] }));      // top ring
            }
        }

        private int WritePlanarFace(List<int> loop)
        {
            // Each call writes three entities, and the point order of the loop decides the face
            // orientation.
            int poly = Ent("IFCPOLYLOOP((" + JoinRefs(loop) + "));");
            int bound = Ent("IFCFACEOUTERBOUND(#" + poly + ",.T.);");
            return Ent("IFCFACE((#" + bound + "));");
        }

        // ================================================================
        // Containment
        // ================================================================
        private void WriteContainment()
        {
            // One spatial containment relation per storey that received products; storeys with
            // none never get a key and are skipped.
            foreach (var kv in _contained)
            {
                if (kv.Value.Count == 0) continue;
                Ent("IFCRELCONTAINEDINSPATIALSTRUCTURE('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(" + JoinRefs(kv.Value) + "),#" + kv.Key + ");");
            }
        }

        // Highest storey whose elevation does not exceed the element's Z (small tolerance).
        // If the element sits below all storeys (e.g. Base Z=0 with negative coords), uses the lowest.
        private StoreyRec FindStorey(double zM)
        {
            // Storeys at 0, 3 and 6 m: Z = 2.99 picks 3 thanks to the 0.02 m tolerance, Z = 5.9
            // picks 3, and Z = -1.5 matches none and falls back to 0.
            StoreyRec fallback = _storeys[0];
            double best = double.NegativeInfinity;
            bool found = false;
            for (int i = 0; i < _storeys.Count; i++)
            {
                double e = _storeys[i].ElevationM;
                // The >= lets a later storey with the same elevation win a tie.
                if (e <= zM + 0.02 && e >= best)
                {
                    best = e;
                    fallback = _storeys[i];
                    found = true;
                }
            }
            if (found) return fallback;

            fallback = _storeys[0];
            for (int i = 1; i < _storeys.Count; i++)
            {
                if (_storeys[i].ElevationM < fallback.ElevationM)
                    fallback = _storeys[i];
            }
            return fallback;
        }

        private void AddContained(int spatialId, int productId)
        {
            // A product list is created the first time a storey is used.
            List<int> productIds;
            if (!_contained.TryGetValue(spatialId, out productIds))
            {
                productIds = new List<int>();
                _contained[spatialId] = productIds;
            }
            productIds.Add(productId);
        }

        // ================================================================
        // Reinforcement
        // ================================================================
        private void WriteReinforcement()
        {
            // Bar paths come from the rebar geometry collector for the current options; nothing is
            // written when none are returned.
            List<IFCRebarGeometry.BarPath> bars = IFCRebarGeometry.Collect(_options);
            if (bars == null || bars.Count == 0) return;

            for (int i = 0; i < bars.Count; i++)
            {
                var b = bars[i];
                // Bars with fewer than two points, or shorter than MinSizeM, are skipped; the
                // 1-based position i + 1 is still consumed, so default names can show gaps.
                if (b == null || b.Points == null || b.Points.Count < 2) continue;

                double lenM = b.LengthM();
                if (lenM < MinSizeM) continue;

                WriteReinforcingBar(b, i + 1, lenM);
            }
        }

        private void WriteReinforcingBar(IFCRebarGeometry.BarPath bar, int index, double lenM)
        {
            // Any diameter below 1 mm, zero and negative included, becomes 8 mm; the swept radius
            // is half the diameter.
            double diaMm = bar.DiameterMm;
            if (diaMm <= 0.0) diaMm = 8.0;
            if (diaMm < 1.0) diaMm = 8.0;
            double rMm = diaMm * 0.5;

            // Centreline polyline in mm (file unit), world coords
            var ptIds = new List<int>(bar.Points.Count);
            // Centreline points are scaled to millimetres in world coordinates, one new point per
            // vertex.
            for (int k = 0; k < bar.Points.Count; k++)
            {
                var p = bar.Points[k];
                ptIds.Add(Point3(p.X * Mm, p.Y * Mm, p.Z * Mm));
            }
            int polyline = Ent("IFCPOLYLINE((" + JoinRefs(ptIds) + "));");

            // Sweep solid along the spine
            int sweep = Ent("IFCSWEPTDISKSOLID(#" + polyline + "," + Num(rMm) + ",$,$,$);");
            // A swept disk along the polyline gives the bar its round body.
            int shapeRep = Ent("IFCSHAPEREPRESENTATION(#" + _bodyContext + ",'Body','AdvancedSweptSolid',(#" + sweep + "));");
            int prodShape = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shapeRep + "));");

            // Local placement at world origin (centreline is already in world coords)
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            // The storey is chosen by the bar's lowest Z; the identity placement at the storey
            // origin keeps the world coordinates of the centreline.
            StoreyRec storey = FindStorey(bar.MinZ());
            if (storey.PlacementId <= 0) storey = _storeys[0];
            int placementId = Ent("IFCLOCALPLACEMENT(#" + storey.PlacementId + ",#" + axis + ");");

            // Default names are "Stirrup" or "Bar" plus the 1-based index, and the host defaults
            // to "R" plus the index.
            string name = !string.IsNullOrEmpty(bar.Name) ? bar.Name : ((bar.IsStirrup ? "Stirrup" : "Bar") + index);
            string host = !string.IsNullOrEmpty(bar.HostKey) ? bar.HostKey : ("R" + index);
            // A 12 mm bar 2.5 m long gives "Rebar D12. L2500.", because Num appends a point to
            // whole numbers.
            string tag = "Rebar D" + Num(diaMm) + " L" + Num(lenM * Mm);

            // Use BuildingElementProxy as a universal host — viewers render the swept body.
            int product = Ent("IFCBUILDINGELEMENTPROXY('" + IfcGuid() + "',#" + _ownerHistory + ",'"
                + Sanitize(name) + "','Description of Object','" + Sanitize(tag) + "',"
                + "#" + placementId + ",#" + prodShape + ",'" + Sanitize(host) + "',.ELEMENT.);");
            AddContained(storey.Id, product);
        }

        // ================================================================
        // Section thickness helpers
        // ================================================================
        private static double FirstPositiveM(params double[] values)
        {
            // Returns the first value above MinSizeM, or 0 when none: (0, 0.25) gives 0.25.
            if (values == null) return 0.0;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] > MinSizeM) return values[i];
            }
            return 0.0;
        }

        private static double ResolveWallThicknessM(int sectionIndex)
        {
            // A missing wall section gives 0, which makes the caller skip the wall; otherwise the
            // own thickness comes before the draft thickness.
            if (!WallStoreAccess.TryGetWall(sectionIndex, out StructuralWall wall) || wall == null)
                return 0.0;
            return FirstPositiveM(wall.Thickness, wall.Draft != null ? wall.Draft.Thickness : 0.0);
        }

        private static double ResolveSlabThicknessM(int sectionIndex, out int matIndex)
        {
            // matIndex stays 0 when the section is missing and is otherwise the slab's material
            // index, even when no thickness resolves.
            matIndex = 0;
            if (!SlabStoreAccess.TryGetSlab(sectionIndex, out StructuralSlab slab) || slab == null)
                return 0.0;

            matIndex = slab.MaterialIndex;
            double draftThickness = 0.0;
            double draftSlabThickness = 0.0;
            double draftOverallDepth = 0.0;
            if (slab.Draft != null)
            {
                draftThickness = slab.Draft.Thickness;
                draftSlabThickness = slab.Draft.SlabThickness;
                draftOverallDepth = slab.Draft.OverallDepth;
            }
            // Priority: the slab's own thickness, slab thickness and overall depth, then the same
            // three from the draft.
            return FirstPositiveM(slab.Thickness, slab.SlabThickness, slab.OverallDepth,
                draftThickness, draftSlabThickness, draftOverallDepth);
        }

        private static double ResolveFootingThicknessM(int sectionIndex, out int matIndex)
        {
            // Same pattern as the slab: material index from the footing, thickness from its own
            // value first, then the draft.
            matIndex = 0;
            if (!FootingStoreAccess.TryGetFooting(sectionIndex, out StructuralFooting footing) || footing == null)
                return 0.0;

            matIndex = footing.MaterialIndex;
            return FirstPositiveM(footing.Thickness, footing.Draft != null ? footing.Draft.Thickness : 0.0);
        }

        // ================================================================
        // Type/property/material associations
        // ================================================================
        private void AssociateElementType(int productId, string ifcProduct, int sectionIndex, string label)
        {
            // Products other than columns, beams and members return without writing; members are
            // typed as .BRACE..
            string typeEntity, predefined;
            if (ifcProduct == "IFCCOLUMN")
            {
                typeEntity = "IFCCOLUMNTYPE";
                predefined = ".COLUMN.";
            }
            else if (ifcProduct == "IFCBEAM")
            {
                typeEntity = "IFCBEAMTYPE";
                predefined = ".BEAM.";
            }
            else if (ifcProduct == "IFCMEMBER")
            {
                typeEntity = "IFCMEMBERTYPE";
                predefined = ".BRACE.";
            }
            else return;

            // One type entity per type entity and section pair; the product is linked through a
            // new IFCRELDEFINESBYTYPE on every call.
            string key = typeEntity + ":" + sectionIndex;
            int typeId;
            if (!_sectionTypes.TryGetValue(key, out typeId))
            {
                typeId = Ent(typeEntity + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(label) + "',$,$,$,$,$,$," + predefined + ");");
                _sectionTypes[key] = typeId;
            }

            Ent("IFCRELDEFINESBYTYPE('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(#" + productId + "),#" + typeId + ");");
        }

        // Pset_ColumnCommon / Pset_BeamCommon / Pset_MemberCommon with a label,
        // bound via IfcRelDefinesByProperties. Minimal but present.
        private void AssociateCommonPset(int productId, string ifcProduct, int sectionIndex, string label)
        {
            // Product types without a mapped common property set return without writing.
            string psetName;
            if (ifcProduct == "IFCCOLUMN") psetName = "Pset_ColumnCommon";
            else if (ifcProduct == "IFCBEAM") psetName = "Pset_BeamCommon";
            else if (ifcProduct == "IFCMEMBER") psetName = "Pset_MemberCommon";
            else if (ifcProduct == "IFCWALLSTANDARDCASE" || ifcProduct == "IFCWALL") psetName = "Pset_WallCommon";
            else if (ifcProduct == "IFCSLAB") psetName = "Pset_SlabCommon";
            else if (ifcProduct == "IFCFOOTING") psetName = "Pset_FootingCommon";
            else return;

            // The cache key includes the label, so one section with two labels gets two property
            // sets; LoadBearing is always written as true.
            string key = psetName + ":" + sectionIndex + ":" + label;
            int setId;
            if (!_psets.TryGetValue(key, out setId))
            {
                int prop1 = Ent("IFCPROPERTYSINGLEVALUE('Reference',$,IFCLABEL('" + Sanitize(label) + "'),$);");
                int prop2 = Ent("IFCPROPERTYSINGLEVALUE('LoadBearing',$,IFCBOOLEAN(.T.),$);");
                setId = Ent("IFCPROPERTYSET('" + IfcGuid() + "',#" + _ownerHistory + ",'" + psetName + "',$,(#" + prop1 + ",#" + prop2 + "));");
                _psets[key] = setId;
            }

            Ent("IFCRELDEFINESBYPROPERTIES('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(#" + productId + "),#" + setId + ");");
        }

        private void AssociateMaterial(int productId, int materialIndex)
        {
            // Indices of 0 or below write nothing.
            if (materialIndex <= 0) return;

            int matId;
            // Each material is written once; its name is the store's name, or "Material" plus the
            // index when the store has none.
            if (!_materials.TryGetValue(materialIndex, out matId))
            {
                string mname = "Material" + materialIndex;
                if (MaterialStoreAccess.TryGetMaterial(materialIndex, out StructuralMaterial m) && m != null && !string.IsNullOrEmpty(m.Name))
                    mname = m.Name;
                matId = Ent("IFCMATERIAL('" + Sanitize(mname) + "');");
                _materials[materialIndex] = matId;
            }

            Ent("IFCRELASSOCIATESMATERIAL('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(#" + productId + "),#" + matId + ");");
        }

        // ================================================================
        // Shell helpers
        // ================================================================
        private List<Vec3> CollectShellPoints(int shellIndex)
        {
            // Point positions are 1-based; entries whose joint is 0 or below are skipped, so the
            // list can be shorter than the point count. Coordinates are metres.
            var pts = new List<Vec3>();
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            for (int i = 1; i <= n; i++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, i);
                if (j <= 0) continue;
                pts.Add(new Vec3 { X = StructuralModelAnalysisBridge.GetX(j), Y = StructuralModelAnalysisBridge.GetY(j), Z = StructuralModelAnalysisBridge.GetZ(j) });
            }
            return pts;
        }

        private static List<Vec3> UniquePlanPoints(List<Vec3> pts)
        {
            // Keeps the first of any points whose X and Y both lie within MinSizeM of an earlier
            // kept point, ignoring Z and keeping order; a closing point that repeats the first is
            // dropped.
            var unique = new List<Vec3>();
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                bool dup = false;
                for (int j = 0; j < unique.Count; j++)
                {
                    if (Math.Abs(unique[j].X - p.X) < MinSizeM && Math.Abs(unique[j].Y - p.Y) < MinSizeM)
                    {
                        dup = true;
                        break;
                    }
                }
                if (!dup) unique.Add(p);
            }
            return unique;
        }

        /// <summary>
        /// Base-edge midpoint, unit plan direction along that edge, and length and height, all in
        /// metres.
        /// </summary>
        private struct WallGeometry
        {
            public double MidX, MidY, MidZ;
            public double DirX, DirY;
            public double LengthM;
            public double HeightM;
        }

        /// <summary>
        /// Finds a wall's base edge and height from its joints: points are merged in 3D, sorted by
        /// Z, the lowest becomes a0, and the base point farthest from it in plan becomes b0.
        /// </summary>
        private static bool TryBuildWallGeometry(List<Vec3> pts, out WallGeometry geo)
        {
            geo = default(WallGeometry);
            if (pts == null || pts.Count < 2) return false;

            // Unique points (keep Z so we can compute the wall height)
            var unique = new List<Vec3>();
            // Three-dimensional merge, unlike UniquePlanPoints, so points above each other stay
            // separate and the height survives.
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                bool dup = false;
                for (int j = 0; j < unique.Count; j++)
                {
                    if (Dist(unique[j], p) < MinSizeM) { dup = true; break; }
                }
                if (!dup) unique.Add(p);
            }
            if (unique.Count < 2) return false;

            // Sort by Z so the lowest two share the same elevation = base axis
            unique.Sort(delegate(Vec3 a, Vec3 b) { return a.Z.CompareTo(b.Z); });

            // Before the base scan, b0 is the next-lowest point, which remains the choice when no
            // other point lies at a0's level.
            Vec3 a0 = unique[0];
            Vec3 b0 = unique[1];
            double lenM = Dist2d(a0, b0);

            // Counts a0 and the following points within 0.02 m of its Z; the list is sorted, so
            // the scan stops at the first higher point.
            int basePairCount = 1;
            for (int i = 1; i < unique.Count; i++)
            {
                if (Math.Abs(unique[i].Z - a0.Z) < 0.02) basePairCount++;
                else break;
            }

            if (basePairCount >= 2)
            {
                for (int k = 1; k < basePairCount; k++)
                {
                    double d = Dist2d(a0, unique[k]);
                    if (d > lenM) { lenM = d; b0 = unique[k]; }
                }
            }

            // Height spans from the lowest to the highest point: a quad (0,0,0), (4,0,0), (4,0,3),
            // (0,0,3) gives length 4, height 3, mid (2,0,0) and direction (1,0).
            double zMin = a0.Z;
            double zMax = unique[unique.Count - 1].Z;
            double heightM = Math.Max(zMax - zMin, 0.0);

            geo.LengthM = Dist2d(a0, b0);
            geo.HeightM = heightM;
            // A base edge with no plan length, such as two points differing only in Z, fails.
            if (geo.LengthM < MinSizeM) return false;

            geo.MidX = (a0.X + b0.X) / 2.0;
            geo.MidY = (a0.Y + b0.Y) / 2.0;
            geo.MidZ = (a0.Z + b0.Z) / 2.0;
            // Dividing by the plan length makes (DirX, DirY) a unit vector in plan.
            geo.DirX = (b0.X - a0.X) / geo.LengthM;
            geo.DirY = (b0.Y - a0.Y) / geo.LengthM;
            return true;
        }

        /// <summary>
        /// Point in metres, used for shell joints and wall geometry.
        /// </summary>
        private struct Vec3
        {
            public double X;
            public double Y;
            public double Z;
        }

        // ================================================================
        // Direction / ref helpers
        // ================================================================
        private int ColumnRefDirection(double rotateDeg)
        {
            // Rotation in degrees to a horizontal reference: 0 gives (0, -1, 0) and 90 gives (1,
            // 0, 0).
            double rad = rotateDeg * Math.PI / 180.0;
            double x = Math.Sin(rad);
            double y = -Math.Cos(rad);
            return Direction(x, y, 0.0);
        }

        private int PerpRefDirection(double ax, double ay, double az, double rotateDeg)
        {
            // Builds a reference direction perpendicular to the frame axis, then turns it about
            // the axis by the rotate angle.
            double perpX, perpY, perpZ;
            // For axes not near vertical, the helper is the horizontal perpendicular (-ay, ax, 0);
            // for near-vertical axes it is +X.
            if (Math.Abs(az) < 0.9)
            {
                perpX = -ay;
                perpY = ax;
                perpZ = 0.0;
            }
            else
            {
                perpX = 1.0;
                perpY = 0.0;
                perpZ = 0.0;
            }

            // Cross product of axis and helper: a beam along +X gives helper (0, 1, 0) and
            // reference (0, 0, 1); a vertical axis gives (0, 1, 0).
            double crossX = ay * perpZ - az * perpY;
            double crossY = az * perpX - ax * perpZ;
            double crossZ = ax * perpY - ay * perpX;
            double len = Math.Sqrt(crossX * crossX + crossY * crossY + crossZ * crossZ);
            // A degenerate cross product falls back to +Y.
            if (len < 1e-9)
            {
                crossX = 0.0;
                crossY = 1.0;
                crossZ = 0.0;
                len = 1.0;
            }
            crossX /= len;
            crossY /= len;
            crossZ /= len;

            // Rotation is skipped for angles within MinSizeM of zero; the axis is normalized first
            // because RotateAround needs a unit axis.
            if (Math.Abs(rotateDeg) > MinSizeM)
            {
                double rad = rotateDeg * Math.PI / 180.0;
                Normalize(ref ax, ref ay, ref az);
                RotateAround(ref crossX, ref crossY, ref crossZ, ax, ay, az, rad);
            }

            return Direction(crossX, crossY, crossZ);
        }

        private static void RotateAround(ref double x, ref double y, ref double z, double ax, double ay, double az, double rad)
        {
            // Rotation matrix about a unit axis, with tda = 1 - cos; positive angles turn
            // counter-clockwise when looking down the axis toward the origin.
            double c = Math.Cos(rad), s = Math.Sin(rad), tda = 1.0 - c;
            double nx = (tda * ax * ax + c) * x + (tda * ax * ay - s * az) * y + (tda * ax * az + s * ay) * z;
            double ny = (tda * ax * ay + s * az) * x + (tda * ay * ay + c) * y + (tda * ay * az - s * ax) * z;
            double nz = (tda * ax * az - s * ay) * x + (tda * ay * az + s * ax) * y + (tda * az * az + c) * z;
            x = nx; y = ny; z = nz;
        }

        private int Direction(double x, double y, double z)
        {
            // A zero vector becomes +Z through Normalize; the key uses six-decimal rounding, so
            // the first vector to reach a key sets the exact values written.
            Normalize(ref x, ref y, ref z);
            string key = RoundKey(x) + "|" + RoundKey(y) + "|" + RoundKey(z);
            int id;
            if (_directions.TryGetValue(key, out id))
                return id;
            id = Ent("IFCDIRECTION((" + Num(x) + "," + Num(y) + "," + Num(z) + "));");
            _directions[key] = id;
            return id;
        }

        private int Point3(double x, double y, double z)
        {
            // Points are not cached: every call writes a new point in whatever units the caller
            // passes.
            return Ent("IFCCARTESIANPOINT((" + Num(x) + "," + Num(y) + "," + Num(z) + "));");
        }

        private static void Normalize(ref double x, ref double y, ref double z)
        {
            double len = Math.Sqrt(x * x + y * y + z * z);
            // Vectors shorter than 1e-12 become +Z rather than dividing by almost zero.
            if (len < 1e-12)
            {
                x = 0.0; y = 0.0; z = 1.0;
                return;
            }
            x /= len;
            y /= len;
            z /= len;
        }

        private static string RoundKey(double v)
        {
            // Six decimals with trailing zeros dropped: 0.70710678 gives "0.707107" and 1.0 gives
            // "1".
            return Math.Round(v, 6).ToString("0.######", CultureInfo.InvariantCulture);
        }

        private static string Num(double v)
        {
            // NaN and infinity are written as 0.
            if (double.IsNaN(v) || double.IsInfinity(v)) v = 0.0;
            string s = v.ToString("0.##############", CultureInfo.InvariantCulture);
            // STEP reals need a decimal point, so whole numbers get a trailing one: 3000 gives
            // "3000." and 0.5 stays "0.5".
            if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0 && s.IndexOf('e') < 0) s += ".";
            return s;
        }

        private static string Sanitize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Apostrophes and line breaks are removed so a value can neither close its quoted STEP
            // string nor split the line.
            s = s.Replace("'", "").Replace("\r", "").Replace("\n", "");

            var sb = new StringBuilder(s.Length);
            bool inExtended = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Printable ASCII is kept; each run of other characters is written as \X2\, four
                // hex digits per UTF-16 unit, and \X0\, e.g. "Ø20" becomes "\X2\00D8\X0\20".
                if (c >= 32 && c <= 126)
                {
                    if (inExtended)
                    {
                        sb.Append("\\X0\\");
                        inExtended = false;
                    }
                    sb.Append(c);
                }
                else
                {
                    if (!inExtended)
                    {
                        sb.Append("\\X2\\");
                        inExtended = true;
                    }
                    sb.Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                }
            }
            // Closes a run that reaches the end of the string.
            if (inExtended) sb.Append("\\X0\\");
            return sb.ToString();
        }

        private static string JoinRefs(List<int> ids)
        {
            // Produces "#1,#2,#3"; an empty list gives an empty string.
            string[] parts = new string[ids.Count];
            for (int i = 0; i < ids.Count; i++) parts[i] = "#" + ids[i];
            return string.Join(",", parts);
        }

        private static double Dist(Vec3 a, Vec3 b)
        {
            // Straight-line distance in 3D.
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static double Dist2d(Vec3 a, Vec3 b)
        {
            // Plan distance, ignoring Z.
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        // ================================================================
        // IFC GlobalId (22-char base64-ish, IFC alphabet)
        // ================================================================
        private static string IfcGuid()
        {
            // A new random GUID for each call, so every rooted entity gets a distinct GlobalId.
            return ToIfcGuid(Guid.NewGuid());
        }

        private static string ToIfcGuid(Guid guid)
        {
            // The 16 bytes become six groups of 8 bits then five of 24 bits, 128 bits in all,
            // written as 2 + 5 × 4 = 22 base-64 characters.
            byte[] guidBytes = guid.ToByteArray();
            uint[] guidGroups = new uint[6];
            // The first uint is split as its top 8 bits (guidGroups[0]) and its low 24 bits (guidGroups[1]), so
            // every group fits in its character count.
            guidGroups[0] = BitConverter.ToUInt32(guidBytes, 0) / 16777216u;
            guidGroups[1] = BitConverter.ToUInt32(guidBytes, 0) % 16777216u;
            // Two bytes from the 16-bit word plus guidBytes[6] form 24 bits: max 65535 * 256 + 255 =
            // 16777215.
            guidGroups[2] = BitConverter.ToUInt16(guidBytes, 4) * 256u + guidBytes[6];
            // The remaining bytes are taken three at a time, first byte highest, giving 24-bit
            // values.
            guidGroups[3] = (uint)(guidBytes[7] * 65536 + guidBytes[8] * 256 + guidBytes[9]);
            guidGroups[4] = (uint)(guidBytes[10] * 65536 + guidBytes[11] * 256 + guidBytes[12]);
            guidGroups[5] = (uint)(guidBytes[13] * 65536 + guidBytes[14] * 256 + guidBytes[15]);

            char[] chars = new char[22];
            // The first group gets two characters and all later ones four, since 64 to the fourth
            // is 2^24.
            int length = 2;
            int offset = 0;
            for (int i = 0; i < 6; i++)
            {
                CvTo64(guidGroups[i], chars, offset, length);
                offset += length;
                length = 4;
            }
            return new string(chars);
        }

        private static void CvTo64(uint number, char[] result, int start, int len)
        {
            // Writes exactly len digits, most significant first; unused high digits come out as
            // the table's first character. 65 with len 2 gives "11".
            uint n = number;
            for (int i = 0; i < len; i++)
            {
                result[start + len - i - 1] = ConversionTable[(int)(n % 64)];
                n /= 64;
            }
        }

        private static int UnixTime()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Whole seconds since the Unix epoch in UTC, truncated to int for the owner history.
            return (int)(DateTime.UtcNow - epoch).TotalSeconds;
        }

        private int Ent(string body)
        {
            // Callers pass the entity text with its trailing semicolon; the returned ID is what
            // other entities reference with '#'.
            _nextId++;
            _sw.WriteLine("#" + _nextId + " = " + body);
            return _nextId;
        }
    }
}
