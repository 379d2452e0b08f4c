/*
 * Writes the structural model as an IFC2X3 STEP text file, made of a header, a project-to-storey
 * tree, frames, rebar, structural shells, architectural walls with their openings, and stairs, as
 * the export options choose. Every entity passes through Ent, which gives it the next id and
 * writes its '#id=' line, so each writer returns ids that later entities reference. WriteHeader
 * must run first because it sets the owner history, contexts, base directions and building
 * placement used everywhere. WriteSpatialTree must precede elements because FindStorey reads the
 * storey list. Elements register with a storey in a shared map that WriteContainment emits last,
 * and model metres are multiplied by 1000 because the file's length unit is millimetres.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MIBEZO.Core;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Single-use writer: one instance owns one open StreamWriter and one id counter. Its caches
    /// map model indexes to entity ids already written, so shared entities such as directions,
    /// profiles, materials, types and property sets are written once per file.
    /// </summary>
    internal sealed class IFCRevitWriter
    {
        /// <summary>
        /// Metres-to-millimetres factor. The header declares millimetres as the length unit, so
        /// every coordinate and size taken from the model in metres is multiplied by this before it
        /// is written.
        /// </summary>
        private const double Mm = 1000.0;
        /// <summary>
        /// Length tolerance in metres. Sizes, lengths and thicknesses below it count as zero and
        /// the element is skipped, and plan points closer than this count as duplicates.
        /// </summary>
        private const double MinSizeM = 1e-6;
        /// <summary>
        /// 64-character alphabet used by CvTo64; a base-64 digit d is written as the character at
        /// index d.
        /// </summary>
        private const string ConversionTable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// Frame type codes returned by the bridge. WriteFrames treats any code other than column
        /// or member, including the beam code, as a beam.
        /// </summary>
        private const int FrameTypeBeam = 1;
        private const int FrameTypeColumn = 2;
        private const int FrameTypeMember = 3;
        /// <summary>
        /// Shell type codes returned by the bridge; shells with any other code are not exported.
        /// </summary>
        private const int ShellTypeFloor = 1;
        private const int ShellTypeWall = 2;
        private const int ShellTypeFooting = 4;

        private readonly StreamWriter _sw;
        private readonly ExportOptions _options;
        private readonly string _version;

        /// <summary>
        /// Id of the last entity written. Ent increments it before writing, so the first entity is
        /// #1 and ids grow by one per line.
        /// </summary>
        private int _nextId;
        /// <summary>
        /// Ids filled in by WriteHeader and referenced by most entities written later; they hold 0
        /// until the header has been written.
        /// </summary>
        private int _ownerHistory;
        private int _bodySubContext;
        private int _axisSubContext;
        private int _origin3;
        private int _dirZ;
        private int _dirX;
        private int _identityPlace;
        private int _buildingPlacement;
        private int _buildingId;

        /// <summary>
        /// Cache of 3D direction entities keyed by the unit vector's components rounded to six
        /// decimals, e.g. "1|0|0". WriteHeader seeds it with the three axis directions, so
        /// Direction(1,0,0) reuses _dirX.
        /// </summary>
        private readonly Dictionary<string, int> _directions = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Material entity id per model material index, filled by AssociateMaterial.
        /// </summary>
        private readonly Dictionary<int, int> _materials = new Dictionary<int, int>();
        /// <summary>
        /// Profile entity id per positive section index, filled by GetOrWriteProfile.
        /// </summary>
        private readonly Dictionary<int, int> _profiles = new Dictionary<int, int>();
        /// <summary>
        /// Type entity id keyed by type entity name and section index, e.g. "IFCBEAMTYPE:7".
        /// </summary>
        private readonly Dictionary<string, int> _sectionTypes = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Property set id keyed by property set name and section index, e.g. "Pset_BeamCommon:7".
        /// </summary>
        private readonly Dictionary<string, int> _psets = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Cache of 2D direction entities for profiles. It is kept apart from _directions because
        /// its keys have two components and its entities have two coordinates.
        /// </summary>
        private readonly Dictionary<string, int> _directions2 = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>
        /// Storeys in the order written. FindStorey reads its first item, so it must be filled
        /// before any element is written.
        /// </summary>
        private readonly List<StoreyRec> _storeys = new List<StoreyRec>();
        /// <summary>
        /// Product ids per storey entity id, collected by AddContained and emitted by
        /// WriteContainment.
        /// </summary>
        private readonly Dictionary<int, List<int>> _contained = new Dictionary<int, List<int>>();

        /// <summary>
        /// Only Write creates instances. Null options fall back to defaults. The version text has
        /// its quotes and line breaks stripped because it goes inside quoted header strings, and an
        /// empty version gives "AMS".
        /// </summary>
        private IFCRevitWriter(StreamWriter sw, ExportOptions options, string version)
        {
            _sw = sw;
            _options = options ?? new ExportOptions();
            _version = string.IsNullOrEmpty(version) ? "AMS" : Sanitize(version);
        }

        /// <summary>
        /// Entry point: opens the file for writing, replacing any existing content, and writes
        /// everything. The using block closes the writer even if an export step throws. A null form
        /// gives the version "AMS".
        /// </summary>
        public static void Write(string filePath, MainForm mainForm, ExportOptions options)
        {
            string version = mainForm != null ? mainForm.thisVersion : "AMS";
            options = options ?? new ExportOptions();
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                IFCRevitWriter w = new IFCRevitWriter(sw, options, version);
                w.WriteFile(filePath);
            }
        }

        /// <summary>
        /// Fixed order: header entities, then the storey tree, then each element group the options
        /// enable, then the containment relations that reference all products, and finally the
        /// lines closing the DATA section and the file.
        /// </summary>
        private void WriteFile(string filePath)
        {
            WriteHeader(filePath);
            WriteSpatialTree();
            if (_options.IncludeColumns || _options.IncludeBeams || _options.IncludeMembers)
            {
                WriteFrames();
            }
            if (_options.IncludeColumnRebar || _options.IncludeBeamRebar) WriteReinforcement();
            // Footings are handled inside WriteShells, so they are exported only when walls or
            // slabs are also enabled besides IncludeFootings.
            if (_options.IncludeWalls || _options.IncludeSlabs) WriteShells();
            if (_options.IncludeArchitecturalWalls) WriteShellArchWalls();
            if (_options.IncludeStairs) WriteStairs();
            // Must follow every element writer, since it reads the products they registered.
            WriteContainment();

            _sw.WriteLine("ENDSEC;");
            _sw.WriteLine("END-ISO-10303-21;");
        }

        /// <summary>
        /// Writes the HEADER section and opens DATA, then the shared entities: owner history, world
        /// axes, one model context with Axis and Body subcontexts, units, and the project, site and
        /// building linked by aggregation relations. The project name comes from the current model
        /// file name with ".amsf" as its extension.
        /// </summary>
        private void WriteHeader(string filePath)
        {
            string name = Path.GetFileName(filePath);
            if (string.IsNullOrEmpty(name)) name = "model.ifc";
            string projectName = "model.amsf";
            if (!string.IsNullOrEmpty(Myglobals.TheFileName))
                projectName = Path.GetFileNameWithoutExtension(Myglobals.TheFileName) + ".amsf";
            string author = Sanitize(Environment.UserName);
            if (string.IsNullOrEmpty(author)) author = "AMS";
            // Local time for FILE_NAME, while the owner history below stores Unix seconds from
            // UnixTime.
            string ts = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            int timestamp = UnixTime();

            _sw.WriteLine("ISO-10303-21;");
            _sw.WriteLine("HEADER;");
            _sw.WriteLine("FILE_DESCRIPTION (('ViewDefinition [CoordinationView_V2.0]'), '2;1');");
            // Name and author pass through Sanitize so a quote cannot end the STEP strings early.
            _sw.WriteLine("FILE_NAME ('" + Sanitize(name) + "','" + ts + "',('" + author + "'),('None'),'" + _version + "','AMS','None');");
            _sw.WriteLine("FILE_SCHEMA(('IFC2X3'));");
            _sw.WriteLine("ENDSEC;");
            _sw.WriteLine();
            _sw.WriteLine("DATA;");

            // Owner history chain: person and organization, then application, then the history
            // with its creation time. Every rooted entity written later references _ownerHistory.
            int person = Ent("IFCPERSON($,'" + author + "','" + author + "',$,$,$,$,$);");
            int org = Ent("IFCORGANIZATION($,'None',$,$,$);");
            int personOrg = Ent("IFCPERSONANDORGANIZATION(#" + person + ",#" + org + ",$);");
            int appOrg = Ent("IFCORGANIZATION($,'Example Software',$,$,$);");
            int app = Ent("IFCAPPLICATION(#" + appOrg + ",'" + _version + "','AMS','AMS');");
            _ownerHistory = Ent("IFCOWNERHISTORY(#" + personOrg + ",#" + app + ",$,.ADDED.,$,$,$," + timestamp + ");");

            _origin3 = Ent("IFCCARTESIANPOINT((0.,0.,0.));");
            _dirZ = Ent("IFCDIRECTION((0.,0.,1.));");
            _dirX = Ent("IFCDIRECTION((1.,0.,0.));");
            int dirY = Ent("IFCDIRECTION((0.,1.,0.));");
            // Seeds the direction cache with the same keys that Direction builds, so later
            // requests for these axes return these ids instead of writing duplicates.
            _directions["0|0|1"] = _dirZ;
            _directions["1|0|0"] = _dirX;
            _directions["0|1|0"] = dirY;

            // World placement at the origin with Z up and X as reference. Products placed at the
            // identity, such as stairs and rebar, use it directly.
            int origWorld = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            _identityPlace = origWorld;
            int repCtx = Ent("IFCGEOMETRICREPRESENTATIONCONTEXT('Model','Model',3,1.E-5,#" + origWorld + ",$);");
            // Frames and walls put their centre lines in the Axis subcontext and their solids in
            // Body.
            _axisSubContext = Ent("IFCGEOMETRICREPRESENTATIONSUBCONTEXT('Axis','Model',*,*,*,*,#" + repCtx + ",$,.GRAPH_VIEW.,$);");
            _bodySubContext = Ent("IFCGEOMETRICREPRESENTATIONSUBCONTEXT('Body','Model',*,*,*,*,#" + repCtx + ",$,.MODEL_VIEW.,$);");

            // Length in millimetres is why every metre value is scaled by Mm; areas and volumes
            // stay in square and cubic metres.
            int lengthUnit = Ent("IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);");
            int areaUnit = Ent("IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.);");
            int volUnit = Ent("IFCSIUNIT(*,.VOLUMEUNIT.,$,.CUBIC_METRE.);");
            int angUnit = Ent("IFCSIUNIT(*,.PLANEANGLEUNIT.,$,.RADIAN.);");
            int units = Ent("IFCUNITASSIGNMENT((#" + lengthUnit + ",#" + areaUnit + ",#" + volUnit + ",#" + angUnit + "));");

            int project = Ent("IFCPROJECT('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(projectName) + "',$,$,$,$,(#" + repCtx + "),#" + units + ");");
            // The site placement is absolute, the building is placed relative to the site, and
            // storeys relative to the building. Element placements elsewhere have no parent and
            // carry absolute coordinates.
            int localPlacement = Ent("IFCLOCALPLACEMENT($,#" + origWorld + ");");
            int site = Ent("IFCSITE('" + IfcGuid() + "',#" + _ownerHistory + ",'Default Site',$,$,#" + localPlacement + ",$,$,.ELEMENT.,$,$,$,$,$);");
            _buildingPlacement = Ent("IFCLOCALPLACEMENT(#" + localPlacement + ",#" + origWorld + ");");
            int building = Ent("IFCBUILDING('" + IfcGuid() + "',#" + _ownerHistory + ",'Default Building',$,$,#" + _buildingPlacement + ",$,$,.ELEMENT.,$,$,$);");
            Ent("IFCRELAGGREGATES('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,#" + project + ",(#" + site + "));");
            Ent("IFCRELAGGREGATES('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,#" + site + ",(#" + building + "));");
            _buildingId = building;
        }

        /// <summary>
        /// Writes one storey per model story index from 0 up to the highest story number,
        /// inclusive. When the model reports no stories it writes a single "Storey 0" at elevation
        /// 0. All storeys are then aggregated under the building.
        /// </summary>
        private void WriteSpatialTree()
        {
            int storyCount = StructuralModelAnalysisBridge.GetStoryCount();
            if (storyCount <= 0)
            {
                _storeys.Add(WriteStorey("Storey 0", 0, 0));
            }
            else
            {
                int topMost = StructuralModelAnalysisBridge.GetStoryNumbers();
                // Inclusive bound: GetStoryNumbers gives the top index, so a topMost of 3 writes
                // storeys 0, 1, 2 and 3.
                for (int i = 0; i <= topMost; i++)
                {
                    string name = StructuralModelAnalysisBridge.GetStoryName(i);
                    double levelM = StructuralModelAnalysisBridge.GetStoryLevel(i);
                    _storeys.Add(WriteStorey(name, levelM, i));
                }
            }
            List<int> storeyIds = new List<int>(_storeys.Count);
            for (int i = 0; i < _storeys.Count; i++) storeyIds.Add(_storeys[i].Id);
            // One aggregation relation from the building to all storeys, in written order.
            Ent("IFCRELAGGREGATES('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,#" + _buildingId + ",(" + JoinRefs(storeyIds) + "));");
        }

        /// <summary>
        /// Returns the storey's entity id, placement id and elevation in metres. The placement sits
        /// at the elevation in millimetres above the building placement, and the elevation
        /// attribute is also in millimetres. An empty name becomes "LEVEL n" from the index, e.g.
        /// "LEVEL 2".
        /// </summary>
        private StoreyRec WriteStorey(string name, double elevM, int legacyIndex)
        {
            if (string.IsNullOrEmpty(name)) name = "LEVEL " + legacyIndex;
            double elevMm = elevM * Mm;
            int origPoint = Point3(0, 0, elevMm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + origPoint + ",#" + _dirZ + ",#" + _dirX + ");");
            int placement = Ent("IFCLOCALPLACEMENT(#" + _buildingPlacement + ",#" + axis + ");");
            int storey = Ent(
                "IFCBUILDINGSTOREY('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',$,$,#" + placement + ",$,$,.ELEMENT.," +
                Num(elevMm) + ");");
            return new StoreyRec { Id = storey, PlacementId = placement, ElevationM = elevM };
        }

        /// <summary>
        /// Exports frames 1..count. Each frame is filtered by selection and by the option for its
        /// kind, placed at its first joint plus its end offsets, and extruded along local axis 1 by
        /// its length. It is then linked to a material, plus a type and a property set that are
        /// shared per section.
        /// </summary>
        private void WriteFrames()
        {
            int count = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= count; i++)
            {
                if (_options.SelectedOnly && StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                int frameType = StructuralModelAnalysisBridge.GetFrameType(i);
                string ifcType;
                if (frameType == FrameTypeColumn)
                {
                    if (!_options.IncludeColumns) continue;
                    ifcType = "IFCCOLUMN";
                }
                else if (frameType == FrameTypeMember)
                {
                    if (!_options.IncludeMembers) continue;
                    ifcType = "IFCMEMBER";
                }
                else
                {
                    if (!_options.IncludeBeams) continue;
                    ifcType = "IFCBEAM";
                }

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                // Frames with an unset joint number are skipped.
                if (j1 <= 0 || j2 <= 0) continue;

                int sectionIndex = StructuralModelAnalysisBridge.GetFrameSection(i);
                // sec may be null after a failed lookup; ResolveSectionDepthM then returns 0 and
                // AssociateMaterial gets index 0.
                SectionStoreAccess.TryGetSection(sectionIndex, out StructuralSection sec);
                double x0, y0, z0;
                ResolveFrameStart(i, frameType, j1, sec, out x0, out y0, out z0);
                // When the reported length is below the tolerance, the straight distance between
                // the two joints is used instead, e.g. joints (0,0,0) and (3,4,0) give 5 m.
                double lengthM = StructuralModelAnalysisBridge.GetFrameLength(i);
                if (lengthM < MinSizeM)
                {
                    double x2 = StructuralModelAnalysisBridge.GetX(j2);
                    double y2 = StructuralModelAnalysisBridge.GetY(j2);
                    double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                    double dx = x2 - StructuralModelAnalysisBridge.GetX(j1);
                    double dy = y2 - StructuralModelAnalysisBridge.GetY(j1);
                    double dz = z2 - StructuralModelAnalysisBridge.GetZ(j1);
                    lengthM = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
                // With columns placed by their top, the length is shortened by the column's top
                // offset from AmsDraw.
                if (frameType == FrameTypeColumn && _options.ColumnPlacementTop)
                {
                    lengthM -= AmsDraw.GetColumnDZ_Top(i);
                }
                // Checked again because the top offset can reduce a valid length to zero or below.
                if (lengthM < MinSizeM) continue;

                int axisDir, refDir;
                ResolveFrameAxes(i, frameType, j1, j2, out axisDir, out refDir);

                // Profile entities are shared per section. The label below names the product, its
                // type and its property set.
                int profileId = GetOrWriteProfile(sectionIndex);
                string profileName = IFCSectionProfileMapping.ProfileName(sec, sectionIndex);

                // The frame index becomes the product's Tag, and the length is passed in
                // millimetres.
                int productId = WriteFrameProduct(ifcType, profileName, i.ToString(), x0, y0, z0,
                    axisDir, refDir, profileId, lengthM * Mm, sec);
                AssociateMaterial(productId, sec != null ? sec.MaterialIndex : 0);
                AssociateElementType(productId, ifcType, sectionIndex, profileName);
                AssociateCommonPset(productId, ifcType, sectionIndex, profileName);
            }
        }

        /// <summary>
        /// Start point in metres: the first joint's coordinates plus the frame's start offsets.
        /// Beams are lowered by half their section depth when beams are placed by their top or beam
        /// rebar is exported, e.g. a 0.6 m deep beam at z 3.0 starts at z 2.7.
        /// </summary>
        private void ResolveFrameStart(int frameIndex, int frameType, int j1, StructuralSection sec, out double x0, out double y0, out double z0)
        {
            x0 = StructuralModelAnalysisBridge.GetX(j1);
            y0 = StructuralModelAnalysisBridge.GetY(j1);
            z0 = StructuralModelAnalysisBridge.GetZ(j1);

            x0 += StructuralModelAnalysisBridge.GetFrameDeltaX1(frameIndex);
            y0 += StructuralModelAnalysisBridge.GetFrameDeltaY1(frameIndex);
            z0 += StructuralModelAnalysisBridge.GetFrameDeltaZ1(frameIndex);

            if (frameType == FrameTypeBeam && (_options.BeamPlacementTop || _options.IncludeBeamRebar))
            {
                double depthM = ResolveSectionDepthM(sec);
                if (depthM > MinSizeM) z0 -= depthM * 0.5;
            }
        }

        /// <summary>
        /// Picks the first size above the tolerance in this order: section depth, section height,
        /// draft depth, draft height, D, HT. Example: depth 0 and height 0.5 give 0.5. A null
        /// section, or sizes all at or below the tolerance, give 0, which leaves beams unshifted.
        /// </summary>
        private static double ResolveSectionDepthM(StructuralSection sec)
        {
            if (sec == null) return 0;
            StructuralSectionDraft draft = sec.Draft;
            double dDepth = draft != null ? draft.Depth : 0;
            double dHeight = draft != null ? draft.Height : 0;
            if (sec.Depth > MinSizeM) return sec.Depth;
            if (sec.Height > MinSizeM) return sec.Height;
            if (dDepth > MinSizeM) return dDepth;
            if (dHeight > MinSizeM) return dHeight;
            if (sec.D > MinSizeM) return sec.D;
            if (sec.HT > MinSizeM) return sec.HT;
            return 0;
        }

        /// <summary>
        /// Produces the extrusion direction and reference direction entity ids. Axis 1 comes from
        /// the frame's local axis 1 end coordinates and falls back to the joint-to-joint vector
        /// when that is near zero. The reference comes from local axis 3, taken from end 2 to end
        /// 1. When that is near zero, columns use their rotation angle in plan and other frames get
        /// a perpendicular from PerpRefDirection, turned by the same angle.
        /// </summary>
        private void ResolveFrameAxes(int frameIndex, int frameType, int j1, int j2, out int axisDir, out int refDir)
        {
            // Each component is clamped to [-1, 1]. Direction normalizes the result later, so only
            // the ratio of the components matters.
            double ax = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 1) -
                                 StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 1));
            double ay = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 1) -
                                 StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 1));
            double az = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 1) -
                                 StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 1));
            // A squared length below 1e-12 means the local axis data is empty.
            if (ax * ax + ay * ay + az * az < 1e-12)
            {
                ax = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
                ay = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
                az = StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1);
            }

            double rx = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 3) -
                                 StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 3));
            double ry = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 3) -
                                 StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 3));
            double rz = ClampDir(StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 3) -
                                 StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 3));

            axisDir = Direction(ax, ay, az);
            // A near-zero axis 3 means no stored reference is usable, so one is derived from the
            // rotation angle.
            if (rx * rx + ry * ry + rz * rz < 1e-12)
            {
                if (frameType == FrameTypeColumn)
                    refDir = ColumnRefDirection(StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex));
                else
                    refDir = PerpRefDirection(ax, ay, az, StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex));
            }
            else
            {
                refDir = Direction(rx, ry, rz);
            }
        }

        /// <summary>
        /// Limits a component to [-1, 1], e.g. 2.5 becomes 1 and -3 becomes -1.
        /// </summary>
        private static double ClampDir(double val)
        {
            if (val > 1) return 1;
            if (val < -1) return -1;
            return val;
        }
        /// <summary>
        /// Exports shells 1..count by type: floors as slabs, walls as walls and footings as base
        /// slabs. Each is gated by its own option and by the selection filter, and other shell
        /// types are passed over.
        /// </summary>
        private void WriteShells()
        {
            int count = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= count; i++)
            {
                if (_options.SelectedOnly && StructuralModelAnalysisBridge.GetShellSelected(i) != 1)
                    continue;
                int shellType = StructuralModelAnalysisBridge.GetShellType(i);
                if (shellType == ShellTypeFloor)
                {
                    if (_options.IncludeSlabs) WriteSlabShell(i, false);
                }
                else if (shellType == ShellTypeWall)
                {
                    if (_options.IncludeWalls) WriteWallShell(i);
                }
                else if (shellType == ShellTypeFooting)
                {
                    if (_options.IncludeFootings) WriteSlabShell(i, true);
                }
            }
        }

        /// <summary>
        /// A wall shell needs at least two distinct points, a thickness from its wall section, and
        /// a usable base line and height; without any of these the shell is skipped without output.
        /// The material comes from the same wall section, or stays 0 so that no material is
        /// attached.
        /// </summary>
        private void WriteWallShell(int shellIndex)
        {
            List<Vec3> points = CollectShellPoints(shellIndex);
            if (points.Count < 2) return;
            int sectionIndex = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            double thicknessM = ResolveWallThicknessM(sectionIndex);
            if (thicknessM < MinSizeM) return;
            int matIndex = 0;
            if (WallStoreAccess.TryGetWall(sectionIndex, out StructuralWall sw) && sw != null) matIndex = sw.MaterialIndex;
            WallGeometry geo;
            if (!TryBuildWallGeometry(points, out geo) || geo.LengthM < MinSizeM || geo.HeightM < MinSizeM) return;
            WriteWallProduct("Wall" + shellIndex, geo.MidX, geo.MidY, geo.MidZ, geo.DirX, geo.DirY,
                geo.LengthM, geo.HeightM, thicknessM, matIndex);
        }

        /// <summary>
        /// Exports architectural walls 1..ShellArch.Number, writing only records with Visible equal
        /// to 0 and, with SelectedOnly, only selected ones. Walls whose axis or thickness cannot be
        /// resolved are skipped. Openings are written after their wall when any of doors, windows
        /// or openings is enabled.
        /// </summary>
        private void WriteShellArchWalls()
        {
            int count = ShellArch.Number;
            for (int i = 1; i <= count; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out StructuralShellArchElement sa) || sa == null)
                    continue;
                if (_options.SelectedOnly && sa.Selected != 1)
                    continue;
                if (sa.Visible != 0)
                    continue;

                IFCArchExtrasGeometry.ArchWallAxis axis;
                if (!IFCArchExtrasGeometry.TryBuildArchWallAxis(sa, out axis))
                    continue;

                double thicknessM;
                int matIndex;
                if (!IFCArchExtrasGeometry.TryResolveArchWallThickness(sa, out thicknessM, out matIndex))
                    continue;

                int wallPlacementId;
                int productId = WriteArchWallProduct("ArchWall" + i, axis.MidX, axis.MidY, axis.MidZ,
                    axis.DirX, axis.DirY, axis.LengthM, axis.HeightM, thicknessM, matIndex, out wallPlacementId);

                if (_options.IncludeDoors || _options.IncludeWindows || _options.IncludeOpenings)
                    WriteArchOpeningsForWall(i, productId, wallPlacementId, axis, thicknessM);
            }
        }

        /// <summary>
        /// Places the wall absolutely at its mid point with local X along its plan direction, and
        /// extrudes a length-by-thickness rectangle up by the height as a single SweptSolid body. A
        /// straight axis of the same length runs along local X, centred on the origin. The storey
        /// is chosen from the mid point's height, and placementId returns the wall's local
        /// placement.
        /// </summary>
        private int WriteArchWallProduct(string name, double midX, double midY, double midZ,
            double dirX, double dirY, double lengthM, double heightM, double thicknessM, int matIndex,
            out int placementId)
        {
            StoreyRec storey = FindStorey(midZ);
            int p = Point3(midX * Mm, midY * Mm, midZ * Mm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + p + ",#" + _dirZ + ",#" + Direction(dirX, dirY, 0) + ");");
            placementId = Ent("IFCLOCALPLACEMENT($,#" + axis + ");");

            int profile = Ent("IFCRECTANGLEPROFILEDEF(.AREA.,'" + Sanitize(name) + "',$, " + Num(lengthM * Mm) + "," + Num(thicknessM * Mm) + ");");
            int placementOrig = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            int solid = Ent("IFCEXTRUDEDAREASOLID(#" + profile + ",#" + placementOrig + ",#" + _dirZ + "," + Num(heightM * Mm) + ");");
            int shape = Ent("IFCSHAPEREPRESENTATION(#" + _bodySubContext + ",'Body','SweptSolid',(#" + solid + "));");
            double halfLen = lengthM * Mm * 0.5;
            // The axis ends sit at minus and plus half the length, e.g. a 4 m wall gives points at
            // -2000 and 2000 mm.
            int ap0 = Point3(-halfLen, 0, 0);
            int ap1 = Point3(halfLen, 0, 0);
            int pl = Ent("IFCPOLYLINE((#" + ap0 + ",#" + ap1 + "));");
            int axShape = Ent("IFCSHAPEREPRESENTATION(#" + _axisSubContext + ",'Axis','Curve3D',(#" + pl + "));");
            int shapes = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shape + ",#" + axShape + "));");
            int wall = Ent("IFCWALLSTANDARDCASE('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',$,$,#" + placementId + ",#" + shapes + ",$);");
            AddContained(storey.Id, wall);
            AssociateMaterial(wall, matIndex);
            return wall;
        }

        /// <summary>
        /// Writes the doors, windows and generic openings of one architectural wall as separate
        /// products. Each is fitted inside the wall's length and height and placed in world
        /// coordinates along the wall axis.
        /// </summary>
        private void WriteArchOpeningsForWall(int wallIndex, int wallProductId, int wallPlacementId,
            IFCArchExtrasGeometry.ArchWallAxis axis, double thicknessM)
        {
            List<ArchOpeningSupport.OpeningRect> list = ArchOpeningSupport.CollectOpenings(wallIndex);
            for (int i = 0; i < list.Count; i++)
            {
                ArchOpeningSupport.OpeningRect o = list[i];
                // Openings whose host is another wall are skipped even though the support list
                // returned them.
                if (_options.SelectedOnly && !IFCArchExtrasGeometry.IsOpeningSelected(o)) continue;
                if (!IFCArchExtrasGeometry.OpeningHostIsWall(o, wallIndex)) continue;

                double openingW, openingH, localX, localZ;
                IFCArchExtrasGeometry.OpeningLocalCentre(axis, o, out localX, out localZ, out openingW, out openingH);
                if (openingW < MinSizeM || openingH < MinSizeM || thicknessM < MinSizeM) continue;

                // Horizontal clamp in wall coordinates, where 0 is the wall's mid point. With a 4
                // m wall (half 2) and a 1 m opening centred at 1.8, the right edge at 2.3 passes
                // 2, so the centre moves to 1.5. An opening as wide as the wall or wider is shrunk
                // to just under the wall length and centred.
                double half = axis.LengthM * 0.5;
                double clippedX = localX;
                double halfW = openingW * 0.5;
                if (clippedX - halfW < -half) clippedX = -half + halfW;
                if (clippedX + halfW > half) clippedX = half - halfW;
                if (openingW > axis.LengthM - 0.0001) { openingW = Math.Max(axis.LengthM - 0.0001, MinSizeM); clippedX = 0; }
                // localZ is the opening's centre height. The bottom is clamped to the wall base
                // and the height is cut at the wall top. Example: a 3 m wall with centre 2.5 and
                // height 1.2 gives bottom 1.9 and top 3.1, so the height becomes 1.1.
                double clippedZ = localZ - 0.5 * openingH;
                if (clippedZ < 0)
                    clippedZ = 0;
                if (clippedZ + openingH > axis.HeightM)
                    openingH = Math.Max(axis.HeightM - clippedZ, MinSizeM);

                // Converts the distance from the mid point into a distance from the start, e.g.
                // 1.5 on a 4 m wall is 3.5 m from the first axis point. wz is the opening's
                // bottom.
                double signedX = clippedX + half;
                double wx = axis.X1 + axis.DirX * signedX;
                double wy = axis.Y1 + axis.DirY * signedX;
                double wz = axis.ZBase + clippedZ;

                // A door takes precedence. A window is neither door nor void, and a void becomes a
                // generic opening. Kinds whose option is off are skipped.
                bool writeDoor = o.IsDoor && _options.IncludeDoors;
                bool writeWindow = !o.IsDoor && !o.IsVoid && _options.IncludeWindows;
                bool writeGenericOpening = o.IsVoid && _options.IncludeOpenings;
                if (!writeDoor && !writeWindow && !writeGenericOpening)
                    continue;

                if (writeDoor)
                {
                    // Door leaf thickness is at least 0.04 m.
                    double leafThickness = Math.Max(o.LeafThickness, 0.04);
                    WriteWorldFillProduct("IFCDOOR", IFCArchExtrasGeometry.FillName(o),
                        wx, wy, wz, axis.DirX, axis.DirY, openingW * Mm, leafThickness * Mm, openingH * Mm);
                }
                else if (writeWindow)
                {
                    // Windows without a positive frame thickness use 0.05 m, and no frame is
                    // thinner than 0.04 m.
                    double frameThickness = Math.Max(o.FrameThickness > 0 ? o.FrameThickness : 0.05, 0.04);
                    WriteWorldFillProduct("IFCWINDOW", IFCArchExtrasGeometry.FillName(o),
                        wx, wy, wz, axis.DirX, axis.DirY, openingW * Mm, frameThickness * Mm, openingH * Mm);
                }
                else if (writeGenericOpening)
                {
                    // Generic openings span the full wall thickness and are written as building
                    // element proxies.
                    WriteWorldFillProduct("IFCBUILDINGELEMENTPROXY", IFCArchExtrasGeometry.OpeningName(o),
                        wx, wy, wz, axis.DirX, axis.DirY, openingW * Mm, thicknessM * Mm, openingH * Mm);
                }
            }
        }

        /// <summary>
        /// Writes a local placement relative to parentPlacementId at the given millimetre offset
        /// and axes, and returns the placement id.
        /// </summary>
        private int WriteRelativePlacement(int parentPlacementId, double xMm, double yMm, double zMm, int axisDirId, int refDirId)
        {
            int p = Point3(xMm, yMm, zMm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + p + ",#" + axisDirId + ",#" + refDirId + ");");
            return Ent("IFCLOCALPLACEMENT(#" + parentPlacementId + ",#" + axis + ");");
        }

        /// <summary>
        /// Box shape for fills: a width-by-depth rectangle extruded up by the height, each size
        /// raised to at least 1 mm, wrapped in a product shape with one SweptSolid body.
        /// </summary>
        private int WriteOpeningSweptShape(double widthMm, double depthMm, double heightMm)
        {
            if (widthMm < 1) widthMm = 1;
            if (depthMm < 1) depthMm = 1;
            if (heightMm < 1) heightMm = 1;
            int profile = Ent("IFCRECTANGLEPROFILEDEF(.AREA.,$,$," + Num(widthMm) + "," + Num(depthMm) + ");");
            int placementOrig = Ent("IFCAXIS2PLACEMENT3D(#" + _origin3 + ",#" + _dirZ + ",#" + _dirX + ");");
            int solid = Ent("IFCEXTRUDEDAREASOLID(#" + profile + ",#" + placementOrig + ",#" + _dirZ + "," + Num(heightMm) + ");");
            int shape = Ent("IFCSHAPEREPRESENTATION(#" + _bodySubContext + ",'Body','SweptSolid',(#" + solid + "));");
            return Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shape + "));");
        }

        /// <summary>
        /// Writes a door, window or proxy with an absolute placement at the given point in metres,
        /// local X along the plan direction, and a box body. Doors and windows get height and width
        /// attributes after the empty Tag, while other types get two empty attributes. The storey
        /// is chosen from zM.
        /// </summary>
        private int WriteWorldFillProduct(string ifcType, string name, double xM, double yM, double zM,
            double dirX, double dirY, double widthMm, double depthMm, double heightMm)
        {
            // Clamping here as well makes the height and width attributes written below match the
            // box that WriteOpeningSweptShape builds.
            if (widthMm < 1) widthMm = 1;
            if (depthMm < 1) depthMm = 1;
            if (heightMm < 1) heightMm = 1;

            StoreyRec storey = FindStorey(zM);
            int p = Point3(xM * Mm, yM * Mm, zM * Mm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + p + ",#" + _dirZ + ",#" + Direction(dirX, dirY, 0) + ");");
            int placement = Ent("IFCLOCALPLACEMENT($,#" + axis + ");");

            int shapes = WriteOpeningSweptShape(widthMm, depthMm, heightMm);

            string extra = (ifcType == "IFCDOOR" || ifcType == "IFCWINDOW")
                ? ",$," + Num(heightMm) + "," + Num(widthMm)
                : ",$,$";
            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',$,$,#" + placement + ",#" + shapes + extra + ");");
            AddContained(storey.Id, product);
            return product;
        }

        /// <summary>
        /// Calls AmsDraw.MakeAllSurfaceStairs first and ignores any exception it throws. Each stair
        /// with Visible equal to 0 that passes the selection filter is then written as a faceted
        /// Brep in world coordinates. The lowest vertex Z picks the storey, and an empty name
        /// becomes "Stair n".
        /// </summary>
        private void WriteStairs()
        {
            try { AmsDraw.MakeAllSurfaceStairs(); } catch { }
            for (int i = 1; i <= Stair.Number; i++)
            {
                if (!StairStoreAccess.TryGetStair(i, out StairElements st) || st == null)
                    continue;
                if (st.Visible != 0) continue;
                if (_options.SelectedOnly && st.Selected != 1) continue;

                List<List<IFCArchExtrasGeometry.Vec3>> faces = IFCArchExtrasGeometry.CollectStairFaces(i);
                if (faces == null || faces.Count == 0) continue;

                // Lowest Z over all face vertices, e.g. faces spanning 3.0 to 6.2 m file the stair
                // under the storey found for 3.0.
                double minZ = faces[0][0].Z;
                for (int f = 0; f < faces.Count; f++)
                for (int p = 0; p < faces[f].Count; p++)
                    if (faces[f][p].Z < minZ) minZ = faces[f][p].Z;

                string name = !string.IsNullOrEmpty(st.Name) ? st.Name : "Stair" + i;
                WriteWorldBrepProduct("IFCSTAIR", name, minZ, faces, ",.NOTDEFINED.");
            }
        }

        /// <summary>
        /// Writes products whose Brep is given in world coordinates. The placement is the world
        /// identity, so the Brep's millimetre coordinates are absolute. extraAttributes is appended
        /// after the empty Tag, e.g. ",.NOTDEFINED.".
        /// </summary>
        private int WriteWorldBrepProduct(string ifcType, string name, double zM,
            List<List<IFCArchExtrasGeometry.Vec3>> facesM, string extraAttributes)
        {
            StoreyRec storey = FindStorey(zM);
            int placement = Ent("IFCLOCALPLACEMENT($,#" + _identityPlace + ");");
            int brepId = WriteWorldFacetedBrep(facesM);
            int shape = Ent("IFCSHAPEREPRESENTATION(#" + _bodySubContext + ",'Body','Brep',(#" + brepId + "));");
            int shapes = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + shape + "));");
            string extra = extraAttributes ?? "";
            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',$,$,#" + placement + ",#" + shapes + ",$" + extra + ");");
            AddContained(storey.Id, product);
            return product;
        }

        /// <summary>
        /// Writes one planar face per ring of at least three points, converted from metres to
        /// millimetres. Every vertex gets its own point entity, so a shared corner is written once
        /// per face. When no ring is usable, a 10 mm prism at the origin is written instead.
        /// </summary>
        private int WriteWorldFacetedBrep(List<List<IFCArchExtrasGeometry.Vec3>> facesM)
        {
            List<int> faces = new List<int>();
            if (facesM != null)
            {
                for (int f = 0; f < facesM.Count; f++)
                {
                    List<IFCArchExtrasGeometry.Vec3> ringM = facesM[f];
                    if (ringM == null || ringM.Count < 3) continue;
                    List<int> loop = new List<int>(ringM.Count);
                    for (int i = 0; i < ringM.Count; i++)
                    {
                        IFCArchExtrasGeometry.Vec3 v = ringM[i];
                        loop.Add(Point3(v.X * Mm, v.Y * Mm, v.Z * Mm));
                    }
                    faces.Add(WritePlanarFace(loop));
                }
            }
            if (faces.Count == 0)
            {
                List<IFCSectionProfileMapping.ProfileSolid2D> tess = IFCSectionProfileMapping.TessellateRectangle(10, 10);
                AddPrismFaces(faces, tess[0].Outer, 10);
            }
            int shell = Ent("IFCCLOSEDSHELL((" + JoinRefs(faces) + "));");
            return Ent("IFCFACETEDBREP(#" + shell + ");");
        }

        /// <summary>
        /// Structural wall: a length-by-thickness rectangle for the SweptSolid and the same
        /// rectangle tessellated for the Brep, both extruded up by the height from a placement at
        /// the mid point with local X along the wall. The axis is written centred on the origin
        /// with the wall's length. The material is attached before the product id is returned.
        /// </summary>
        private int WriteWallProduct(string name, double midX, double midY, double midZ,
            double dirX, double dirY, double lengthM, double heightM, double thicknessM, int matIndex,
            out int placementId)
        {
            int profile = Ent("IFCRECTANGLEPROFILEDEF(.AREA.,'" + Sanitize(name) + "',$, " + Num(lengthM * Mm) + "," + Num(thicknessM * Mm) + ");");
            List<IFCSectionProfileMapping.ProfileSolid2D> tess = IFCSectionProfileMapping.TessellateRectangle(lengthM * Mm, thicknessM * Mm);
            int product = WriteSweptProduct("IFCWALLSTANDARDCASE", name, midX, midY, midZ, _dirZ,
                Direction(dirX, dirY, 0), profile, heightM * Mm, tess, out placementId, null, true, lengthM * Mm);
            AssociateMaterial(product, matIndex);
            return product;
        }

        /// <summary>
        /// Overload for callers that need no placement id.
        /// </summary>
        private void WriteWallProduct(string name, double midX, double midY, double midZ,
            double dirX, double dirY, double lengthM, double heightM, double thicknessM, int matIndex)
        {
            int placementId;
            WriteWallProduct(name, midX, midY, midZ, dirX, dirY, lengthM, heightM, thicknessM, matIndex, out placementId);
        }

        /// <summary>
        /// Writes a floor slab or footing from a shell's joints as a vertical extrusion of its plan
        /// outline. Points are deduplicated in plan, the first remaining point becomes the
        /// placement origin, and the outline is stored relative to it. Example: points (2,3),
        /// (6,3), (6,5) give origin (2,3) and outline (0,0), (4000,0), (4000,2000) mm.
        /// </summary>
        private void WriteSlabShell(int shellIndex, bool footing)
        {
            List<Vec3> points = CollectShellPoints(shellIndex);
            if (points.Count < 3) return;
            int sectionIndex = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            double thicknessM;
            int matIndex;
            string ifcType;
            string suffix;
            string predefined;
            if (footing)
            {
                thicknessM = ResolveFootingThicknessM(sectionIndex, out matIndex);
                ifcType = "IFCSLAB";
                suffix = "Footing" + shellIndex;
                predefined = ",.BASESLAB.";
            }
            else
            {
                thicknessM = ResolveSlabThicknessM(sectionIndex, out matIndex);
                ifcType = "IFCSLAB";
                suffix = "Slab" + shellIndex;
                predefined = ",.FLOOR.";
            }
            // A missing section or thickness gives 0 and the shell is skipped. A shell whose
            // points collapse to fewer than three in plan is skipped as well.
            if (thicknessM < MinSizeM) return;
            List<Vec3> planPts = UniquePlanPoints(points);
            if (planPts.Count < 3) return;
            double baseX = planPts[0].X;
            double baseY = planPts[0].Y;
            // The elevation is the first unique point's Z. With top placement the slab moves down
            // by its thickness so that its top lies at that Z.
            double zAvg = planPts[0].Z;
            if (!footing && _options.FloorPlacementTop) zAvg -= thicknessM;
            else if (footing && _options.FootingPlacementTop) zAvg -= thicknessM;

            List<int> ptIds = new List<int>();
            for (int i = 0; i < planPts.Count; i++)
                ptIds.Add(Point2((planPts[i].X - baseX) * Mm, (planPts[i].Y - baseY) * Mm));
            // The polyline is closed by repeating the first point id at the end.
            ptIds.Add(ptIds[0]);
            int polyline = Ent("IFCPOLYLINE((" + JoinRefs(ptIds) + "));");
            int profile = Ent("IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#" + polyline + ");");

            List<IFCSectionProfileMapping.ProfilePoint> outer = new List<IFCSectionProfileMapping.ProfilePoint>();
            for (int i = 0; i < planPts.Count; i++)
                outer.Add(new IFCSectionProfileMapping.ProfilePoint((planPts[i].X - baseX) * Mm, (planPts[i].Y - baseY) * Mm));
            // The same outline, without the closing point, is tessellated for the Brep body.
            List<IFCSectionProfileMapping.ProfileSolid2D> tess = IFCSectionProfileMapping.TessellateOutline(outer);

            // Slabs get no axis. predefined adds .FLOOR. or .BASESLAB. after the empty Tag.
            int product = WriteSweptProduct(ifcType, suffix, baseX, baseY, zAvg, _dirZ, _dirX,
                profile, thicknessM * Mm, tess, predefined, false, 0);
            AssociateMaterial(product, matIndex);
        }

        /// <summary>
        /// Overload that discards the placement id.
        /// </summary>
        private int WriteSweptProduct(string ifcType, string name, double xM, double yM, double zM,
            int axisDirId, int refDirId, int profileId, double depthMm, List<IFCSectionProfileMapping.ProfileSolid2D> tess,
            string extraAttributes = null, bool writeAxis = false, double axisLengthMm = 0)
        {
            int placementId;
            return WriteSweptProduct(ifcType, name, xM, yM, zM, axisDirId, refDirId, profileId, depthMm, tess,
                out placementId, extraAttributes, writeAxis, axisLengthMm);
        }

        /// <summary>
        /// Core writer for extruded products. It places the product absolutely at the point in
        /// metres with the given axis and reference directions, and builds the body with
        /// WriteBodyShape. The product is written with Tag $ plus any extra attributes and
        /// registered with the storey chosen by zM.
        /// </summary>
        private int WriteSweptProduct(string ifcType, string name, double xM, double yM, double zM,
            int axisDirId, int refDirId, int profileId, double depthMm, List<IFCSectionProfileMapping.ProfileSolid2D> tess,
            out int placementId, string extraAttributes = null, bool writeAxis = false, double axisLengthMm = 0)
        {
            StoreyRec storey = FindStorey(zM);
            int p = Point3(xM * Mm, yM * Mm, zM * Mm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + p + ",#" + axisDirId + ",#" + refDirId + ");");
            placementId = Ent("IFCLOCALPLACEMENT($,#" + axis + ");");

            int shapes = WriteBodyShape(profileId, depthMm, tess, writeAxis, axisLengthMm, false);

            string extra = extraAttributes ?? "";
            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',$,$,#" + placementId + ",#" + shapes + ",$" + extra + ");");
            AddContained(storey.Id, product);
            return product;
        }

        /// <summary>
        /// Writes a column, beam or member placed at its start point with local Z along the frame,
        /// so the body and the axis both run from 0 to lengthMm along local Z. The profile name
        /// becomes the product name and the frame index its Tag.
        /// </summary>
        private int WriteFrameProduct(string ifcType, string typeName, string tag,
            double xM, double yM, double zM, int axisDirId, int refDirId, int profileId,
            double lengthMm, StructuralSection sec)
        {
            StoreyRec storey = FindStorey(zM);
            int p = Point3(xM * Mm, yM * Mm, zM * Mm);
            int axis = Ent("IFCAXIS2PLACEMENT3D(#" + p + ",#" + axisDirId + ",#" + refDirId + ");");
            int placement = Ent("IFCLOCALPLACEMENT($,#" + axis + ");");

            List<IFCSectionProfileMapping.ProfileSolid2D> tess = IFCSectionProfileMapping.Tessellate(sec);
            int shapes = WriteBodyShape(profileId, lengthMm, tess, true, lengthMm, true);

            int product = Ent(ifcType + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(typeName) + "',$,$,#" + placement + ",#" + shapes + ",'" + Sanitize(tag) + "');");
            AddContained(storey.Id, product);
            return product;
        }

        /// <summary>
        /// Builds a product shape with two Body representations of the same solid: a faceted Brep
        /// and an extruded area solid along local Z. An Axis polyline is added when requested and
        /// the length exceeds the tolerance. axisAlongZ draws a frame axis from the origin up local
        /// Z; otherwise the axis is centred on the origin along local X, as for walls.
        /// </summary>
        private int WriteBodyShape(int profileId, double depthMm, List<IFCSectionProfileMapping.ProfileSolid2D> tess,
            bool writeAxis, double axisLengthMm, bool axisAlongZ)
        {
            int brepId = WriteFacetedBrep(tess, depthMm);
            int solid = Ent("IFCEXTRUDEDAREASOLID(#" + profileId + ",#" + _identityPlace + ",#" + _dirZ + "," + Num(depthMm) + ");");
            int bodyBrep = Ent("IFCSHAPEREPRESENTATION(#" + _bodySubContext + ",'Body','Brep',(#" + brepId + "));");
            int bodySolid = Ent("IFCSHAPEREPRESENTATION(#" + _bodySubContext + ",'Body','SweptSolid',(#" + solid + "));");

            if (writeAxis && axisLengthMm > MinSizeM)
            {
                int ap0, ap1;
                if (axisAlongZ)
                {
                    ap0 = _origin3;
                    ap1 = Point3(0, 0, axisLengthMm);
                }
                else
                {
                    double half = axisLengthMm * 0.5;
                    ap0 = Point3(-half, 0, 0);
                    ap1 = Point3(half, 0, 0);
                }
                int axPl = Ent("IFCPOLYLINE((#" + ap0 + ",#" + ap1 + "));");
                int axShape = Ent("IFCSHAPEREPRESENTATION(#" + _axisSubContext + ",'Axis','Curve3D',(#" + axPl + "));");
                return Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + bodyBrep + ",#" + bodySolid + ",#" + axShape + "));");
            }
            return Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + bodyBrep + ",#" + bodySolid + "));");
        }

        /// <summary>
        /// Extrudes each tessellated piece from z 0 to depthMm. Pieces with an inner ring of the
        /// same point count become tubes, others become prisms of their outer ring, and pieces with
        /// fewer than three outer points are dropped. A null or empty list, or no resulting faces,
        /// fall back to a 10 by 10 mm rectangle; the depth is at least 1 mm.
        /// </summary>
        private int WriteFacetedBrep(List<IFCSectionProfileMapping.ProfileSolid2D> solids, double depthMm)
        {
            if (solids == null || solids.Count == 0)
                solids = IFCSectionProfileMapping.TessellateRectangle(10, 10);
            if (depthMm < 1) depthMm = 1;

            List<int> faces = new List<int>();
            for (int f = 0; f < solids.Count; f++)
            {
                IFCSectionProfileMapping.ProfileSolid2D solid = solids[f];
                if (solid == null || solid.Outer == null || solid.Outer.Count < 3) continue;
                // An inner ring with a different point count cannot be paired vertex by vertex, so
                // the piece is written as a solid prism of its outer ring.
                if (solid.Inner != null && solid.Inner.Count == solid.Outer.Count)
                    AddTubeFaces(faces, solid.Outer, solid.Inner, depthMm);
                else
                    AddPrismFaces(faces, solid.Outer, depthMm);
            }
            if (faces.Count == 0)
            {
                List<IFCSectionProfileMapping.ProfileSolid2D> fallback = IFCSectionProfileMapping.TessellateRectangle(10, 10);
                AddPrismFaces(faces, fallback[0].Outer, depthMm);
            }

            int shell = Ent("IFCCLOSEDSHELL((" + JoinRefs(faces) + "));");
            return Ent("IFCFACETEDBREP(#" + shell + ");");
        }

        /// <summary>
        /// Adds n+2 faces for a ring of n points: bottom, top and one quad per edge, e.g. 6 faces
        /// and 8 points for a rectangle. The bottom loop is reversed so that it runs opposite to
        /// the top loop.
        /// </summary>
        private void AddPrismFaces(List<int> faces, List<IFCSectionProfileMapping.ProfilePoint> ring, double depthMm)
        {
            int n = ring.Count;
            int[] botIds = new int[n];
            int[] topIds = new int[n];
            for (int i = 0; i < n; i++)
            {
                botIds[i] = Point3(ring[i].X, ring[i].Y, 0);
                topIds[i] = Point3(ring[i].X, ring[i].Y, depthMm);
            }

            List<int> bottom = new List<int>(n);
            List<int> top = new List<int>(n);
            for (int i = n - 1; i >= 0; i--) bottom.Add(botIds[i]);
            for (int i = 0; i < n; i++) top.Add(topIds[i]);
            faces.Add(WritePlanarFace(bottom));
            faces.Add(WritePlanarFace(top));

            for (int i = 0; i < n; i++)
            {
                // Wraps the last edge back to the first point, e.g. with n of 4 the edge from
                // index 3 goes to 0.
                int j = (i + 1) % n;
                faces.Add(WritePlanarFace(new List<int>
                {
                    botIds[i], botIds[j], topIds[j], topIds[i]
                }));
            }
        }

        /// <summary>
        /// Adds 4n faces for paired rings of n points. Each edge gets an outer side quad, an inner
        /// side quad, a bottom strip and a top strip, and the strips between the rings close the
        /// ends without caps. The inner side loop runs reversed relative to the outer one.
        /// </summary>
        private void AddTubeFaces(List<int> faces, List<IFCSectionProfileMapping.ProfilePoint> outer,
            List<IFCSectionProfileMapping.ProfilePoint> inner, double depthMm)
        {
            int n = outer.Count;
            int[] outerBot = new int[n];
            int[] outerTop = new int[n];
            int[] innerBot = new int[n];
            int[] innerTop = new int[n];
            for (int i = 0; i < n; i++)
            {
                outerBot[i] = Point3(outer[i].X, outer[i].Y, 0);
                outerTop[i] = Point3(outer[i].X, outer[i].Y, depthMm);
                innerBot[i] = Point3(inner[i].X, inner[i].Y, 0);
                innerTop[i] = Point3(inner[i].X, inner[i].Y, depthMm);
            }

            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                faces.Add(WritePlanarFace(new List<int> { outerBot[i], outerBot[j], outerTop[j], outerTop[i] }));
                faces.Add(WritePlanarFace(new List<int> { innerBot[j], innerBot[i], innerTop[i], innerTop[j] }));
                faces.Add(WritePlanarFace(new List<int> { outerBot[i], innerBot[i], innerBot[j], outerBot[j] }));
                faces.Add(WritePlanarFace(new List<int> { outerTop[i], outerTop[j], innerTop[j], innerTop[i] }));
            }
        }

        /// <summary>
        /// Each face costs three entities: a poly loop, an outer bound with orientation true, and
        /// the face itself.
        /// </summary>
        private int WritePlanarFace(List<int> loop)
        {
            int poly = Ent("IFCPOLYLOOP((" + JoinRefs(loop) + "));");
            int bound = Ent("IFCFACEOUTERBOUND(#" + poly + ",.T.);");
            return Ent("IFCFACE((#" + bound + "));");
        }

        /// <summary>
        /// Writes one containment relation per storey that received products; storeys without
        /// products get none.
        /// </summary>
        private void WriteContainment()
        {
            foreach (KeyValuePair<int, List<int>> kv in _contained)
            {
                if (kv.Value.Count == 0) continue;
                Ent("IFCRELCONTAINEDINSPATIALSTRUCTURE('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(" + JoinRefs(kv.Value) + "),#" + kv.Key + ");");
            }
        }

        /// <summary>
        /// Picks the highest storey whose elevation is at most 0.02 m above zM, so a point just
        /// below a level still lands on it. Example: with storeys at 0, 3 and 6 m, zM 2.99 gives
        /// the 3 m storey and zM 2.5 gives the 0 m one. When every storey is higher than zM + 0.02,
        /// the lowest storey is returned. The list must hold at least one storey.
        /// </summary>
        private StoreyRec FindStorey(double zM)
        {
            StoreyRec best = _storeys[0];
            double bestElev = double.NegativeInfinity;
            bool found = false;
            for (int i = 0; i < _storeys.Count; i++)
            {
                double e = _storeys[i].ElevationM;
                // Because the test is >=, a later storey at the same elevation replaces an earlier
                // one.
                if (e <= zM + 0.02 && e >= bestElev)
                {
                    bestElev = e;
                    best = _storeys[i];
                    found = true;
                }
            }
            if (!found)
            {
                best = _storeys[0];
                for (int i = 1; i < _storeys.Count; i++)
                {
                    if (_storeys[i].ElevationM < best.ElevationM) best = _storeys[i];
                }
            }
            return best;
        }

        /// <summary>
        /// Creates the storey's list on first use.
        /// </summary>
        private void AddContained(int storeyId, int productId)
        {
            List<int> list;
            if (!_contained.TryGetValue(storeyId, out list))
            {
                list = new List<int>();
                _contained[storeyId] = list;
            }
            list.Add(productId);
        }

        /// <summary>
        /// Writes one reinforcing bar per collected path that has at least two points and a length
        /// above the tolerance. Its position in the list plus one numbers unnamed bars.
        /// </summary>
        private void WriteReinforcement()
        {
            List<IFCRebarGeometry.BarPath> bars = IFCRebarGeometry.Collect(_options);
            if (bars == null || bars.Count == 0) return;
            for (int i = 0; i < bars.Count; i++)
            {
                IFCRebarGeometry.BarPath bar = bars[i];
                if (bar == null || bar.Points == null || bar.Points.Count < 2) continue;
                double lenM = bar.LengthM();
                if (lenM < MinSizeM) continue;
                WriteReinforcingBar(bar, i + 1, lenM);
            }
        }

        /// <summary>
        /// One straight bar (or stirrup polyline) as IFCREINFORCINGBAR with an IfcPolyline axis
        /// swept by a disk.
        /// </summary>
        private void WriteReinforcingBar(IFCRebarGeometry.BarPath bar, int index, double lenM)
        {
            // Diameters that are not positive, or below 1 mm, fall back to 8 mm. The area is the
            // disk area, e.g. 16 mm gives radius 8 and about 201.06 mm².
            double diaMm = bar.DiameterMm > 0 ? bar.DiameterMm : 8.0;
            if (diaMm < 1) diaMm = 8.0;
            double radiusMm = diaMm * 0.5;
            double area = Math.PI * radiusMm * radiusMm;
            double lenMm = lenM * Mm;

            // The path is written in absolute millimetres because the placement below is the world
            // identity.
            List<int> pointIds = new List<int>(bar.Points.Count);
            for (int i = 0; i < bar.Points.Count; i++)
            {
                IFCRebarGeometry.Pt p = bar.Points[i];
                pointIds.Add(Point3(p.X * Mm, p.Y * Mm, p.Z * Mm));
            }
            int axisPl = Ent("IFCPOLYLINE((" + JoinRefs(pointIds) + "));");
            int disk = Ent("IFCSWEPTDISKSOLID(#" + axisPl + "," + Num(radiusMm) + ",$,$,$);");
            int bodyShape = Ent("IFCSHAPEREPRESENTATION(#" + _bodySubContext + ",'Body','AdvancedSweptSolid',(#" + disk + "));");
            int shapes = Ent("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + bodyShape + "));");
            int placement = Ent("IFCLOCALPLACEMENT($,#" + _identityPlace + ");");

            // For index 5, an unnamed bar becomes Stirrup5 or Bar5, and a bar without a host key
            // gets the tag R5.
            string name = !string.IsNullOrEmpty(bar.Name) ? bar.Name
                : (bar.IsStirrup ? "Stirrup" : "Bar") + index;
            string tag = !string.IsNullOrEmpty(bar.HostKey) ? bar.HostKey : "R" + index;
            int product = Ent("IFCREINFORCINGBAR('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(name) + "',$,$,#" + placement + ",#" + shapes + ",'" + Sanitize(tag) + "',$, " + Num(diaMm) + "," + Num(area) + "," + Num(lenMm) + ",.NOTDEFINED.,$);");

            // The storey comes from the bar's lowest Z.
            StoreyRec storey = FindStorey(bar.MinZ());
            AddContained(storey.Id, product);
        }

        /// <summary>
        /// Returns the first value above the tolerance, e.g. (0, 0.2, 0.3) gives 0.2. No such
        /// value, or a null array, gives 0. The callers use it to choose between a record's own
        /// size and its draft size.
        /// </summary>
        private static double FirstPositiveM(params double[] values)
        {
            if (values == null) return 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] > MinSizeM) return values[i];
            }
            return 0;
        }

        /// <summary>
        /// Takes the wall thickness from the record, then from its draft; a missing wall gives 0.
        /// </summary>
        private static double ResolveWallThicknessM(int sectionIndex)
        {
            if (!WallStoreAccess.TryGetWall(sectionIndex, out StructuralWall w) || w == null) return 0;
            return FirstPositiveM(w.Thickness, w.Draft != null ? w.Draft.Thickness : 0);
        }

        /// <summary>
        /// Tries the slab's thickness, slab thickness and overall depth, then the same three from
        /// its draft. The material index is set even when no thickness is found, and a missing slab
        /// gives 0 with material 0.
        /// </summary>
        private static double ResolveSlabThicknessM(int sectionIndex, out int matIndex)
        {
            matIndex = 0;
            if (!SlabStoreAccess.TryGetSlab(sectionIndex, out StructuralSlab sl) || sl == null) return 0;
            matIndex = sl.MaterialIndex;
            double draftT = 0, draftSlab = 0, draftDepth = 0;
            if (sl.Draft != null)
            {
                draftT = sl.Draft.Thickness;
                draftSlab = sl.Draft.SlabThickness;
                draftDepth = sl.Draft.OverallDepth;
            }
            return FirstPositiveM(sl.Thickness, sl.SlabThickness, sl.OverallDepth, draftT, draftSlab, draftDepth);
        }

        /// <summary>
        /// Takes the footing thickness from the record, then from its draft, and sets the material
        /// index as for slabs.
        /// </summary>
        private static double ResolveFootingThicknessM(int sectionIndex, out int matIndex)
        {
            matIndex = 0;
            if (!FootingStoreAccess.TryGetFooting(sectionIndex, out StructuralFooting ft) || ft == null) return 0;
            matIndex = ft.MaterialIndex;
            return FirstPositiveM(ft.Thickness, ft.Draft != null ? ft.Draft.Thickness : 0);
        }

        /// <summary>
        /// Returns a profile entity for a section, written through IFCSectionProfileMapping with
        /// this writer's own emit helpers so that its entities draw ids from the same counter. Only
        /// positive section indexes are cached; an index of 0 or below writes a new profile on
        /// every call.
        /// </summary>
        private int GetOrWriteProfile(int sectionIndex)
        {
            int existing;
            if (sectionIndex > 0 && _profiles.TryGetValue(sectionIndex, out existing)) return existing;
            SectionStoreAccess.TryGetSection(sectionIndex, out StructuralSection sec);
            IFCSectionProfileMapping.Emit emit = new IFCSectionProfileMapping.Emit
            {
                Ent = Ent,
                Point2 = Point2,
                Direction2 = Direction2,
                Num = Num,
                Sanitize = Sanitize
            };
            int profile = IFCSectionProfileMapping.WriteProfile(sec, sectionIndex, emit);
            if (sectionIndex > 0) _profiles[sectionIndex] = profile;
            return profile;
        }

        /// <summary>
        /// Links a frame product to a type entity shared by all products of the same kind and
        /// section, named by the first product's label. Members use the predefined type BRACE.
        /// Every call writes its own relation, so each product gets one.
        /// </summary>
        private void AssociateElementType(int productId, string ifcProduct, int sectionIndex, string label)
        {
            string typeEntity;
            string preDef;
            if (ifcProduct == "IFCCOLUMN")
            {
                typeEntity = "IFCCOLUMNTYPE";
                preDef = ".COLUMN.";
            }
            else if (ifcProduct == "IFCBEAM")
            {
                typeEntity = "IFCBEAMTYPE";
                preDef = ".BEAM.";
            }
            else if (ifcProduct == "IFCMEMBER")
            {
                typeEntity = "IFCMEMBERTYPE";
                preDef = ".BRACE.";
            }
            else
            {
                return;
            }

            string key = typeEntity + ":" + sectionIndex;
            int typeId;
            if (!_sectionTypes.TryGetValue(key, out typeId))
            {
                typeId = Ent(typeEntity + "('" + IfcGuid() + "',#" + _ownerHistory + ",'" + Sanitize(label) + "',$,$,$,$,$,$," + preDef + ");");
                _sectionTypes[key] = typeId;
            }
            Ent("IFCRELDEFINESBYTYPE('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(#" + productId + "),#" + typeId + ");");
        }

        /// <summary>
        /// Shares the common property set the same way; the set holds one 'Reference' property with
        /// the section label.
        /// </summary>
        private void AssociateCommonPset(int productId, string ifcProduct, int sectionIndex, string label)
        {
            string pset;
            if (ifcProduct == "IFCCOLUMN") pset = "Pset_ColumnCommon";
            else if (ifcProduct == "IFCBEAM") pset = "Pset_BeamCommon";
            else if (ifcProduct == "IFCMEMBER") pset = "Pset_MemberCommon";
            else return;

            string key = pset + ":" + sectionIndex;
            int psetId;
            if (!_psets.TryGetValue(key, out psetId))
            {
                int prop = Ent("IFCPROPERTYSINGLEVALUE('Reference',$,IFCLABEL('" + Sanitize(label) + "'),$);");
                psetId = Ent("IFCPROPERTYSET('" + IfcGuid() + "',#" + _ownerHistory + ",'" + pset + "',$,(#" + prop + "));");
                _psets[key] = psetId;
            }
            Ent("IFCRELDEFINESBYPROPERTIES('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(#" + productId + "),#" + psetId + ");");
        }

        /// <summary>
        /// Attaches a material by index; an index of 0 or below attaches nothing. The material
        /// entity is written once per index, named from the material store, or Material3 for index
        /// 3 when the record is missing or unnamed. Each product gets its own association relation.
        /// </summary>
        private void AssociateMaterial(int productId, int materialIndex)
        {
            if (materialIndex <= 0) return;
            int matId;
            if (!_materials.TryGetValue(materialIndex, out matId))
            {
                string name = "Material" + materialIndex;
                if (MaterialStoreAccess.TryGetMaterial(materialIndex, out StructuralMaterial mat) &&
                    mat != null && !string.IsNullOrEmpty(mat.Name))
                    name = mat.Name;
                matId = Ent("IFCMATERIAL('" + Sanitize(name) + "');");
                _materials[materialIndex] = matId;
            }
            Ent("IFCRELASSOCIATESMATERIAL('" + IfcGuid() + "',#" + _ownerHistory + ",$,$,(#" + productId + "),#" + matId + ");");
        }

        /// <summary>
        /// Reads a shell's corner joints in order from point 1 to the reported count, skipping
        /// unset joint numbers; coordinates stay in metres.
        /// </summary>
        private List<Vec3> CollectShellPoints(int shellIndex)
        {
            List<Vec3> pts = new List<Vec3>();
            int num = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            for (int point = 1; point <= num; point++)
            {
                int jointNo = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, point);
                if (jointNo <= 0) continue;
                pts.Add(new Vec3
                {
                    X = StructuralModelAnalysisBridge.GetX(jointNo),
                    Y = StructuralModelAnalysisBridge.GetY(jointNo),
                    Z = StructuralModelAnalysisBridge.GetZ(jointNo)
                });
            }
            return pts;
        }

        /// <summary>
        /// Drops points whose X and Y both lie within the tolerance of an earlier kept point,
        /// keeping first occurrences in order. Z is ignored, so the top and bottom corners of a
        /// vertical shell collapse into one.
        /// </summary>
        private static List<Vec3> UniquePlanPoints(List<Vec3> pts)
        {
            List<Vec3> result = new List<Vec3>();
            for (int i = 0; i < pts.Count; i++)
            {
                Vec3 v = pts[i];
                bool dup = false;
                for (int k = 0; k < result.Count; k++)
                {
                    if (Math.Abs(result[k].X - v.X) < MinSizeM && Math.Abs(result[k].Y - v.Y) < MinSizeM)
                    {
                        dup = true;
                        break;
                    }
                }
                if (!dup) result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Derives a wall's base line from its corner points. After 3D deduplication the points are
        /// sorted by Z. The lowest is one end, and the other is the bottom point (within 0.02 m of
        /// it) farthest from it in plan, or the second point when only one lies at the bottom.
        /// Example: corners (0,0,0), (5,0,0), (0,0,3), (5,0,3) give length 5, height 3, mid
        /// (2.5,0,0), and direction (1,0) when (0,0,0) sorts first.
        /// </summary>
        private static bool TryBuildWallGeometry(List<Vec3> pts, out WallGeometry geo)
        {
            geo = default(WallGeometry);
            if (pts == null || pts.Count < 2) return false;

            List<Vec3> unique = new List<Vec3>();
            for (int i = 0; i < pts.Count; i++)
            {
                Vec3 candidate = pts[i];
                bool exists = false;
                for (int j = 0; j < unique.Count; j++)
                {
                    if (Dist(unique[j], candidate) < MinSizeM)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists) unique.Add(candidate);
            }
            if (unique.Count < 2) return false;

            unique.Sort(delegate (Vec3 a, Vec3 b) { return a.Z.CompareTo(b.Z); });

            Vec3 bot1 = unique[0];
            Vec3 bot2 = unique[1];
            double maxBotDist = Dist2d(bot1, bot2);
            int botEnd = 1;
            // The bottom run ends at the first point more than 0.02 m above the lowest one;
            // because the list is sorted, the run is contiguous.
            for (int i = 1; i < unique.Count; i++)
            {
                if (Math.Abs(unique[i].Z - bot1.Z) < 0.02) botEnd = i + 1;
                else break;
            }
            if (botEnd >= 2)
            {
                for (int i = 1; i < botEnd; i++)
                {
                    double d = Dist2d(bot1, unique[i]);
                    if (d > maxBotDist)
                    {
                        maxBotDist = d;
                        bot2 = unique[i];
                    }
                }
            }

            double baseZ = bot1.Z;
            double topZ = unique[unique.Count - 1].Z;
            geo.LengthM = Dist2d(bot1, bot2);
            geo.HeightM = Math.Max(topZ - baseZ, 0);
            // Fails when the two base ends coincide in plan, as for a shell whose only distinct
            // points stack vertically.
            if (geo.LengthM < MinSizeM) return false;

            geo.MidX = (bot1.X + bot2.X) * 0.5;
            geo.MidY = (bot1.Y + bot2.Y) * 0.5;
            geo.MidZ = (bot1.Z + bot2.Z) * 0.5;
            // Unit plan direction from the first base end to the second.
            geo.DirX = (bot2.X - bot1.X) / geo.LengthM;
            geo.DirY = (bot2.Y - bot1.Y) / geo.LengthM;
            return true;
        }

        /// <summary>
        /// Point in metres private to this writer, separate from IFCArchExtrasGeometry.Vec3.
        /// </summary>
        private struct Vec3
        {
            public double X;
            public double Y;
            public double Z;
        }

        /// <summary>
        /// Wall base geometry in metres: base mid point, unit plan direction, plan length and
        /// height.
        /// </summary>
        private struct WallGeometry
        {
            public double MidX;
            public double MidY;
            public double MidZ;
            public double DirX;
            public double DirY;
            public double LengthM;
            public double HeightM;
        }

        /// <summary>
        /// Storey entity id, its placement id and its elevation in metres; FindStorey reads the
        /// elevation.
        /// </summary>
        private struct StoreyRec
        {
            public int Id;
            public int PlacementId;
            public double ElevationM;
        }

        /// <summary>
        /// Horizontal reference for columns from the rotation angle in degrees: 0 gives (0,-1,0)
        /// and 90 gives (1,0,0).
        /// </summary>
        private int ColumnRefDirection(double rotateDeg)
        {
            double rad = rotateDeg * Math.PI / 180.0;
            return Direction(Math.Sin(rad), -Math.Cos(rad), 0);
        }

        /// <summary>
        /// Builds a reference direction perpendicular to the axis. A non-vertical axis is crossed
        /// with its horizontal perpendicular (-ay, ax, 0), giving a vector in the vertical plane
        /// through the axis. A near-vertical axis (|az| at least 0.9) is crossed with (1,0,0)
        /// instead. Example: axis (1,0,0) gives (0,0,1), and axis (0,0,1) gives (0,1,0). The result
        /// is then turned about the axis by rotateDeg.
        /// </summary>
        private int PerpRefDirection(double ax, double ay, double az, double rotateDeg)
        {
            // Normalizes the local copies so that RotateAround below receives a unit axis.
            Normalize(ref ax, ref ay, ref az);
            double x, y, z;
            if (Math.Abs(az) < 0.9)
            {
                x = -ay;
                y = ax;
                z = 0;
            }
            else
            {
                x = 1;
                y = 0;
                z = 0;
            }
            double nx = ay * z - az * y;
            double ny = az * x - ax * z;
            double nz = ax * y - ay * x;
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // Falls back to (0,1,0) if the cross product vanishes.
            if (len < 1e-9)
            {
                nx = 0;
                ny = 1;
                nz = 0;
                len = 1;
            }
            nx /= len;
            ny /= len;
            nz /= len;

            if (Math.Abs(rotateDeg) > MinSizeM)
            {
                double rad = rotateDeg * Math.PI / 180.0;
                RotateAround(ref nx, ref ny, ref nz, ax, ay, az, rad);
            }
            return Direction(nx, ny, nz);
        }

        /// <summary>
        /// Rotates (x,y,z) by rad about the unit axis (ax,ay,az) using the axis-angle rotation
        /// matrix; the axis must already be normalized. Example: (0,0,1) turned 90 degrees about
        /// (1,0,0) becomes (0,-1,0).
        /// </summary>
        private static void RotateAround(ref double x, ref double y, ref double z,
            double ax, double ay, double az, double rad)
        {
            double c = Math.Cos(rad);
            double s = Math.Sin(rad);
            double t = 1.0 - c;
            double nx = (t * ax * ax + c) * x + (t * ax * ay - s * az) * y + (t * ax * az + s * ay) * z;
            double ny = (t * ax * ay + s * az) * x + (t * ay * ay + c) * y + (t * ay * az - s * ax) * z;
            double nz = (t * ax * az - s * ay) * x + (t * ay * az + s * ax) * y + (t * az * az + c) * z;
            x = nx;
            y = ny;
            z = nz;
        }

        /// <summary>
        /// Returns a cached or newly written direction for the normalized vector; a zero vector
        /// becomes (0,0,1). Keys use six rounded decimals, so vectors that differ only beyond that
        /// share one entity.
        /// </summary>
        private int Direction(double x, double y, double z)
        {
            Normalize(ref x, ref y, ref z);
            string key = RoundKey(x) + "|" + RoundKey(y) + "|" + RoundKey(z);
            int id;
            if (_directions.TryGetValue(key, out id)) return id;
            id = Ent("IFCDIRECTION((" + Num(x) + "," + Num(y) + "," + Num(z) + "));");
            _directions[key] = id;
            return id;
        }

        /// <summary>
        /// 2D counterpart for profile directions; a zero vector becomes (1,0).
        /// </summary>
        private int Direction2(double x, double y)
        {
            double len = Math.Sqrt(x * x + y * y);
            if (len < 1e-12)
            {
                x = 1;
                y = 0;
            }
            else
            {
                x /= len;
                y /= len;
            }
            string key = RoundKey(x) + "|" + RoundKey(y);
            int id;
            if (_directions2.TryGetValue(key, out id)) return id;
            id = Ent("IFCDIRECTION((" + Num(x) + "," + Num(y) + "));");
            _directions2[key] = id;
            return id;
        }

        /// <summary>
        /// Writes a new point entity on every call; points are not cached.
        /// </summary>
        private int Point3(double x, double y, double z)
        {
            return Ent("IFCCARTESIANPOINT((" + Num(x) + "," + Num(y) + "," + Num(z) + "));");
        }

        private int Point2(double x, double y)
        {
            return Ent("IFCCARTESIANPOINT((" + Num(x) + "," + Num(y) + "));");
        }

        /// <summary>
        /// Scales to unit length; a vector shorter than 1e-12 becomes (0,0,1).
        /// </summary>
        private static void Normalize(ref double x, ref double y, ref double z)
        {
            double mag = Math.Sqrt(x * x + y * y + z * z);
            if (mag < 1e-12)
            {
                x = 0;
                y = 0;
                z = 1;
            }
            else
            {
                x /= mag;
                y /= mag;
                z /= mag;
            }
        }

        /// <summary>
        /// Cache key text, e.g. 0.70710678 becomes "0.707107" and 1.0 becomes "1".
        /// </summary>
        private static string RoundKey(double v)
        {
            return Math.Round(v, 6).ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Real number text with up to 12 significant digits in invariant culture, so the decimal
        /// separator is always a point. NaN and infinities are written as 0.
        /// </summary>
        private static string Num(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) v = 0;
            return v.ToString("G12", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes single quotes, carriage returns and line feeds so the text can sit inside a
        /// quoted STEP string; null or empty gives "". Example: "Level 1's" becomes "Level 1s".
        /// </summary>
        private static string Sanitize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("'", "").Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Reference list text, e.g. ids 3, 7, 9 give "#3,#7,#9"; an empty list gives "".
        /// </summary>
        private static string JoinRefs(List<int> ids)
        {
            string[] refs = new string[ids.Count];
            for (int i = 0; i < ids.Count; i++) refs[i] = "#" + ids[i];
            return string.Join(",", refs);
        }

        private static double Dist(Vec3 a, Vec3 b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            double dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Plan distance, ignoring Z.
        /// </summary>
        private static double Dist2d(Vec3 a, Vec3 b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Fresh 22-character global id for each rooted entity.
        /// </summary>
        private static string IfcGuid()
        {
            return ToIfcGuid(Guid.NewGuid());
        }

        /// <summary>
        /// Packs the GUID's 16 bytes into 22 base-64 characters. The first word holds the top 8
        /// bits of the first 32-bit field and becomes 2 characters. Five 24-bit words follow, each
        /// becoming 4 characters: the low 24 bits of that field, then the remaining 12 bytes taken
        /// three at a time. That covers 8 + 5 × 24 = 128 bits.
        /// </summary>
        internal static string ToIfcGuid(Guid guid)
        {
            byte[] guidBytes = guid.ToByteArray();
            uint[] words = new uint[6];
            words[0] = BitConverter.ToUInt32(guidBytes, 0) / 0x1000000;
            words[1] = BitConverter.ToUInt32(guidBytes, 0) % 0x1000000;
            words[2] = BitConverter.ToUInt16(guidBytes, 4) * 0x100U + guidBytes[6];
            words[3] = (uint)(guidBytes[7] * 0x10000 + guidBytes[8] * 0x100 + guidBytes[9]);
            words[4] = (uint)(guidBytes[10] * 0x10000 + guidBytes[11] * 0x100 + guidBytes[12]);
            words[5] = (uint)(guidBytes[13] * 0x10000 + guidBytes[14] * 0x100 + guidBytes[15]);

            // 2 + 5 × 4 = 22 characters; len switches from 2 to 4 after the first word.
            char[] result = new char[22];
            int len = 2;
            int start = 0;
            for (int i = 0; i < 6; i++)
            {
                CvTo64(words[i], result, start, len);
                start += len;
                len = 4;
            }
            return new string(result);
        }

        /// <summary>
        /// Writes len base-64 digits of number, most significant first, e.g. 65 with len 2 gives
        /// digits 1 and 1. Any higher digits beyond len are dropped.
        /// </summary>
        private static void CvTo64(uint number, char[] result, int start, int len)
        {
            uint n = number;
            for (int i = 0; i < len; i++)
            {
                result[start + len - i - 1] = ConversionTable[(int)(n % 64)];
                n /= 64;
            }
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, truncated to int, used as the owner history
        /// creation time.
        /// </summary>
        private static int UnixTime()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Writes one entity line '#id=body' and returns its id; the body must carry its own
        /// closing ');'. Every DATA entity passes through here.
        /// </summary>
        private int Ent(string body)
        {
            _nextId++;
            _sw.WriteLine("#" + _nextId + "=" + body);
            return _nextId;
        }
    }
}
