// Stand-in for the ETABS API (ETABSv1): the program and model objects behind cOAPI and
// cSapModel. They keep in memory what the caller sends (points, areas, frame assignments,
// materials, springs, diaphragms, load patterns and cases, combinations, edited tables) and
// answer from that: a point, material, spring, diaphragm, case or combination that was not
// defined gives a nonzero return, as in the API. Load patterns and frame sections may come in
// through edited tables, so assignments naming them are kept without that check.
using System;
using System.Collections.Generic;
using System.Text;

namespace ETABSv1
{
    public partial class Helper
    {
        /// <summary>
        /// ProgramObject hands out one Model, and each interface property of that Model returns the
        /// same object, so every call shares one set of dictionaries. Most setters check their
        /// inputs and then record the values through Assign, keyed by a kind (often with the load
        /// pattern name appended) and by the item name. With replace false, the values are added to
        /// that item's list instead of overwriting it. New points, areas and frames with no name,
        /// or a name already taken, get the next free number as their name. InitializeNewModel and
        /// NewBlank empty everything and restart those counters.
        /// </summary>
        private sealed class ProgramObject : cOAPI
        {
            private readonly Model _model = new Model();

            public cSapModel SapModel
            {
                get { return _model; }
            }

            /// <summary>
            /// Only returns 0. Unlike ETABS, no program is started, and SapModel can be used
            /// without calling this.
            /// </summary>
            public int ApplicationStart()
            {
                return 0;
            }
        }

        private sealed class Model : cSapModel, cAreaObj, cCombo, cDatabaseTables, cDiaphragm, cFile, cFrameObj,
            cLoadCases, cLoadPatterns, cPointObj, cPropFrame, cPropLineSpring, cPropMaterial, cPropPointSpring, cView
        {
            private const double MergeTolerance = 1e-6;

            private sealed class Point
            {
                public double X, Y, Z;
            }

            private sealed class EditedTable
            {
                public int Version;
                public string[] Fields;
                public int Records;
                public string[] Data;
            }

            private eUnits _units = eUnits.kip_in_F;
            private readonly Dictionary<string, Point> _points = new Dictionary<string, Point>();
            private readonly Dictionary<string, string[]> _areas = new Dictionary<string, string[]>();
            private readonly Dictionary<string, string[]> _frames = new Dictionary<string, string[]>();
            private readonly Dictionary<string, string> _frameSections = new Dictionary<string, string>();
            private readonly Dictionary<string, eMatType> _materials = new Dictionary<string, eMatType>();
            private readonly HashSet<string> _diaphragms = new HashSet<string>();
            private readonly HashSet<string> _pointSprings = new HashSet<string>();
            private readonly HashSet<string> _lineSprings = new HashSet<string>();
            private readonly HashSet<string> _loadPatterns = new HashSet<string>();
            private readonly HashSet<string> _loadCases = new HashSet<string>();
            private readonly Dictionary<string, List<KeyValuePair<string, double>>> _combos = new Dictionary<string, List<KeyValuePair<string, double>>>();
            private readonly Dictionary<string, EditedTable> _pendingTables = new Dictionary<string, EditedTable>();
            private readonly Dictionary<string, EditedTable> _tables = new Dictionary<string, EditedTable>();

            // Every assignment made to a named item: kind of assignment -> item name -> values.
            private readonly Dictionary<string, Dictionary<string, List<object[]>>> _assignments = new Dictionary<string, Dictionary<string, List<object[]>>>();
            private int _nextPoint = 1;
            private int _nextArea = 1;
            private int _nextFrame = 1;

            private int Assign(string kind, string name, bool replace, params object[] values)
            {
                if (string.IsNullOrEmpty(name)) return 1;
                Dictionary<string, List<object[]>> byName;
                if (!_assignments.TryGetValue(kind, out byName))
                {
                    byName = new Dictionary<string, List<object[]>>();
                    _assignments[kind] = byName;
                }
                List<object[]> list;
                if (!byName.TryGetValue(name, out list) || replace)
                {
                    list = new List<object[]>();
                    byName[name] = list;
                }
                list.Add(values);
                return 0;
            }

            private static T[] Copy<T>(T[] a)
            {
                return a == null ? null : (T[])a.Clone();
            }

            #region cSapModel

            public cAreaObj AreaObj { get { return this; } }
            public cDatabaseTables DatabaseTables { get { return this; } }
            public cDiaphragm Diaphragm { get { return this; } }
            public cFile File { get { return this; } }
            public cFrameObj FrameObj { get { return this; } }
            public cLoadCases LoadCases { get { return this; } }
            public cLoadPatterns LoadPatterns { get { return this; } }
            public cPointObj PointObj { get { return this; } }
            public cPropFrame PropFrame { get { return this; } }
            public cPropLineSpring PropLineSpring { get { return this; } }
            public cPropMaterial PropMaterial { get { return this; } }
            public cPropPointSpring PropPointSpring { get { return this; } }
            public cCombo RespCombo { get { return this; } }
            public cView View { get { return this; } }

            public int InitializeNewModel(eUnits Units = eUnits.kip_in_F)
            {
                Clear();
                _units = Units;
                return 0;
            }

            private void Clear()
            {
                _points.Clear();
                _areas.Clear();
                _frames.Clear();
                _frameSections.Clear();
                _materials.Clear();
                _diaphragms.Clear();
                _pointSprings.Clear();
                _lineSprings.Clear();
                _loadPatterns.Clear();
                _loadCases.Clear();
                _combos.Clear();
                _pendingTables.Clear();
                _tables.Clear();
                _assignments.Clear();
                _nextPoint = 1;
                _nextArea = 1;
                _nextFrame = 1;
            }

            #endregion

            #region cFile, cView

            int cFile.NewBlank()
            {
                // A blank model starts with the program's default patterns and cases.
                Clear();
                _loadPatterns.Add("Dead");
                _loadPatterns.Add("Live");
                _loadCases.Add("Modal");
                _loadCases.Add("Dead");
                _loadCases.Add("Live");
                return 0;
            }

            /// <summary>
            /// Does nothing and returns 0, unlike ETABS, which redraws the view window.
            /// </summary>
            int cView.RefreshView(int Window, bool Zoom)
            {
                return 0;
            }

            #endregion

            #region tables

            int cDatabaseTables.SetTableForEditingArray(string TableKey, ref int TableVersion, ref string[] FieldsKeysIncluded, int NumberRecords, ref string[] TableData)
            {
                if (string.IsNullOrEmpty(TableKey) || FieldsKeysIncluded == null || FieldsKeysIncluded.Length == 0 || NumberRecords < 0) return 1;
                int length = TableData == null ? 0 : TableData.Length;
                if (length != NumberRecords * FieldsKeysIncluded.Length) return 1;
                _pendingTables[TableKey] = new EditedTable
                {
                    Version = TableVersion,
                    Fields = Copy(FieldsKeysIncluded),
                    Records = NumberRecords,
                    Data = Copy(TableData) ?? new string[0],
                };
                return 0;
            }

            /// <summary>
            /// Unlike ETABS, which checks the tables and builds the model items they describe, this
            /// always reports zero errors and warnings and only moves the data into _tables. No
            /// other method here reads _tables, so no point, frame, section or pattern comes into
            /// being from an applied table.
            /// </summary>
            int cDatabaseTables.ApplyEditedTables(bool FillImportLog, ref int NumFatalErrors, ref int NumErrorMsgs, ref int NumWarnMsgs, ref int NumInfoMsgs, ref string ImportLog)
            {
                StringBuilder log = new StringBuilder();
                foreach (KeyValuePair<string, EditedTable> t in _pendingTables)
                {
                    _tables[t.Key] = t.Value;
                    log.AppendLine(t.Key + ": " + t.Value.Records + " record(s) imported.");
                }
                NumFatalErrors = 0;
                NumErrorMsgs = 0;
                NumWarnMsgs = 0;
                NumInfoMsgs = _pendingTables.Count;
                _pendingTables.Clear();
                if (FillImportLog) ImportLog = log.ToString();
                return 0;
            }

            #endregion

            #region points

            /// <summary>
            /// CSys and MergeNumber are ignored: coordinates are taken as global, and a point
            /// merges with any point at the same place. ETABS converts from CSys and merges only
            /// points that share a MergeNumber.
            /// </summary>
            int cPointObj.AddCartesian(double X, double Y, double Z, ref string Name, string UserName, string CSys, bool MergeOff, int MergeNumber)
            {
                if (!MergeOff)
                {
                    foreach (KeyValuePair<string, Point> p in _points)
                    {
                        if (Math.Abs(p.Value.X - X) <= MergeTolerance && Math.Abs(p.Value.Y - Y) <= MergeTolerance
                            && Math.Abs(p.Value.Z - Z) <= MergeTolerance)
                        {
                            Name = p.Key;
                            return 0;
                        }
                    }
                }
                string name = UserName;
                if (string.IsNullOrEmpty(name) || _points.ContainsKey(name))
                {
                    while (_points.ContainsKey(_nextPoint.ToString())) _nextPoint++;
                    name = _nextPoint.ToString();
                }
                _points[name] = new Point { X = X, Y = Y, Z = Z };
                Name = name;
                return 0;
            }

            /// <summary>
            /// ItemType is ignored by every point and frame setter, so Name is always one object's
            /// name. ETABS instead treats Name as a group, or applies the call to the selection,
            /// for the other item types.
            /// </summary>
            private int PointAssign(string kind, string name, bool replace, params object[] values)
            {
                if (name == null || !_points.ContainsKey(name)) return 1;
                return Assign(kind, name, replace, values);
            }

            int cPointObj.SetDiaphragm(string Name, eDiaphragmOption DiaphragmOption, string DiaphragmName)
            {
                if (DiaphragmOption == eDiaphragmOption.DefinedDiaphragm && !_diaphragms.Contains(DiaphragmName ?? "")) return 1;
                return PointAssign("PointDiaphragm", Name, true, DiaphragmOption, DiaphragmName);
            }

            int cPointObj.SetLoadDispl(string Name, string LoadPat, ref double[] Value, bool Replace, string CSys, eItemType ItemType)
            {
                if (string.IsNullOrEmpty(LoadPat) || Value == null || Value.Length < 6) return 1;
                return PointAssign("PointLoadDispl:" + LoadPat, Name, Replace, Copy(Value), CSys);
            }

            int cPointObj.SetLoadForce(string Name, string LoadPat, ref double[] Value, bool Replace, string CSys, eItemType ItemType)
            {
                if (string.IsNullOrEmpty(LoadPat) || Value == null || Value.Length < 6) return 1;
                return PointAssign("PointLoadForce:" + LoadPat, Name, Replace, Copy(Value), CSys);
            }

            int cPointObj.SetMass(string Name, ref double[] M, eItemType ItemType, bool IsLocalCSys, bool Replace)
            {
                if (M == null || M.Length < 6) return 1;
                return PointAssign("PointMass", Name, Replace, Copy(M), IsLocalCSys);
            }

            int cPointObj.SetRestraint(string Name, ref bool[] Value, eItemType ItemType)
            {
                if (Value == null || Value.Length < 6) return 1;
                return PointAssign("PointRestraint", Name, true, Copy(Value));
            }

            int cPointObj.SetSpringAssignment(string Name, string SpringProp, eItemType ItemType)
            {
                if (!_pointSprings.Contains(SpringProp ?? "")) return 1;
                return PointAssign("PointSpring", Name, true, SpringProp);
            }

            #endregion

            #region areas

            int cAreaObj.AddByCoord(int NumberPoints, ref double[] X, ref double[] Y, ref double[] Z, ref string Name, string PropName, string UserName, string CSys)
            {
                if (NumberPoints < 3 || X == null || Y == null || Z == null
                    || X.Length < NumberPoints || Y.Length < NumberPoints || Z.Length < NumberPoints) return 1;
                string[] corners = new string[NumberPoints];
                for (int i = 0; i < NumberPoints; i++)
                {
                    string point = null;
                    ((cPointObj)this).AddCartesian(X[i], Y[i], Z[i], ref point);
                    corners[i] = point;
                }
                return AddArea(corners, ref Name, PropName, UserName);
            }

            int cAreaObj.AddByPoint(int NumberPoints, ref string[] Point, ref string Name, string PropName, string UserName)
            {
                if (NumberPoints < 3 || Point == null || Point.Length < NumberPoints) return 1;
                string[] corners = new string[NumberPoints];
                for (int i = 0; i < NumberPoints; i++)
                {
                    if (Point[i] == null || !_points.ContainsKey(Point[i])) return 1;
                    corners[i] = Point[i];
                }
                return AddArea(corners, ref Name, PropName, UserName);
            }

            private int AddArea(string[] corners, ref string name, string propName, string userName)
            {
                string n = userName;
                if (string.IsNullOrEmpty(n) || _areas.ContainsKey(n))
                {
                    while (_areas.ContainsKey(_nextArea.ToString())) _nextArea++;
                    n = _nextArea.ToString();
                }
                _areas[n] = corners;
                Assign("AreaProperty", n, true, propName);
                name = n;
                return 0;
            }

            #endregion

            #region frames

            int cFrameObj.AddByPoint(string Point1, string Point2, ref string Name, string PropName, string UserName)
            {
                if (Point1 == null || Point2 == null || Point1 == Point2 || !_points.ContainsKey(Point1) || !_points.ContainsKey(Point2)) return 1;
                string n = UserName;
                if (string.IsNullOrEmpty(n) || _frames.ContainsKey(n))
                {
                    while (_frames.ContainsKey(_nextFrame.ToString())) _nextFrame++;
                    n = _nextFrame.ToString();
                }
                _frames[n] = new[] { Point1, Point2 };
                Assign("FrameSection", n, true, string.IsNullOrEmpty(PropName) ? "Default" : PropName);
                Name = n;
                return 0;
            }

            int cFrameObj.GetNameList(ref int NumberNames, ref string[] MyName)
            {
                MyName = new List<string>(_frames.Keys).ToArray();
                NumberNames = MyName.Length;
                return 0;
            }

            int cFrameObj.GetPoints(string Name, ref string Point1, ref string Point2)
            {
                string[] ends;
                if (Name == null || !_frames.TryGetValue(Name, out ends)) return 1;
                Point1 = ends[0];
                Point2 = ends[1];
                return 0;
            }

            int cFrameObj.SetSection(string Name, string PropName, eItemType ItemType, double SVarRelStartLoc, double SVarTotalLength)
            {
                if (Name == null || !_frames.ContainsKey(Name) || string.IsNullOrEmpty(PropName)) return 1;
                return Assign("FrameSection", Name, true, PropName);
            }

            /// <summary>
            /// This method, and the frame load, local-axis, modifier, release and spring setters
            /// below, never check that Name is an existing frame. An unknown name is stored and 0
            /// comes back, where ETABS returns nonzero for an object it does not have.
            /// </summary>
            int cFrameObj.SetEndLengthOffset(string Name, bool AutoOffset, double Length1, double Length2, double RZ, eItemType ItemType)
            {
                return Assign("FrameEndLengthOffset", Name, true, AutoOffset, Length1, Length2, RZ);
            }

            int cFrameObj.SetInsertionPoint(string Name, int CardinalPoint, bool Mirror2, bool StiffTransform, ref double[] Offset1, ref double[] Offset2, string CSys, eItemType ItemType)
            {
                if (CardinalPoint < 1 || CardinalPoint > 11) return 1;
                return Assign("FrameInsertionPoint", Name, true, CardinalPoint, Mirror2, StiffTransform, Copy(Offset1), Copy(Offset2), CSys);
            }

            int cFrameObj.SetLoadDistributed(string Name, string LoadPat, int MyType, int Dir, double Dist1, double Dist2, double Val1, double Val2, string CSys, bool RelDist, bool Replace, eItemType ItemType)
            {
                if (string.IsNullOrEmpty(LoadPat)) return 1;
                return Assign("FrameLoadDistributed:" + LoadPat, Name, Replace, MyType, Dir, Dist1, Dist2, Val1, Val2, CSys, RelDist);
            }

            int cFrameObj.SetLoadPoint(string Name, string LoadPat, int MyType, int Dir, double Dist, double Val, string CSys, bool RelDist, bool Replace, eItemType ItemType)
            {
                if (string.IsNullOrEmpty(LoadPat)) return 1;
                return Assign("FrameLoadPoint:" + LoadPat, Name, Replace, MyType, Dir, Dist, Val, CSys, RelDist);
            }

            int cFrameObj.SetLocalAxes(string Name, double Ang, eItemType ItemType)
            {
                return Assign("FrameLocalAxes", Name, true, Ang);
            }

            int cFrameObj.SetModifiers(string Name, ref double[] Value, eItemType ItemType)
            {
                if (Value == null || Value.Length < 8) return 1;
                return Assign("FrameModifiers", Name, true, Copy(Value));
            }

            int cFrameObj.SetReleases(string Name, ref bool[] II, ref bool[] JJ, ref double[] StartValue, ref double[] EndValue, eItemType ItemType)
            {
                if (II == null || JJ == null || II.Length < 6 || JJ.Length < 6) return 1;
                return Assign("FrameReleases", Name, true, Copy(II), Copy(JJ), Copy(StartValue), Copy(EndValue));
            }

            int cFrameObj.SetSpringAssignment(string Name, string SpringProp, eItemType ItemType)
            {
                if (!_lineSprings.Contains(SpringProp ?? "")) return 1;
                return Assign("FrameSpring", Name, true, SpringProp);
            }

            #endregion

            #region properties

            private int FrameSection(string name, string matProp, string shape, params double[] dims)
            {
                // Every dimension of a section must be positive.
                if (string.IsNullOrEmpty(name) || !_materials.ContainsKey(matProp ?? "")) return 1;
                foreach (double d in dims)
                {
                    if (!(d > 0)) return 1;
                }
                _frameSections[name] = shape;
                return Assign("SectionShape", name, true, shape, matProp, Copy(dims));
            }

            int cPropFrame.SetAngle(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Angle", T3, T2, Tf, Tw);
            }

            int cPropFrame.SetChannel(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Channel", T3, T2, Tf, Tw);
            }

            int cPropFrame.SetCircle(string Name, string MatProp, double T3, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Circle", T3);
            }

            /// <summary>
            /// Only T3, T2, Area, I22 and I33 are checked and kept. The shear areas, torsion
            /// constant, section and plastic moduli and radii of gyration are accepted and dropped,
            /// while ETABS stores them with the section.
            /// </summary>
            int cPropFrame.SetGeneral(string Name, string MatProp, double T3, double T2, double Area, double As2, double As3, double Torsion, double I22, double I33, double S22, double S33, double Z22, double Z33, double R22, double R33, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "General", T3, T2, Area, I22, I33);
            }

            int cPropFrame.SetISection(string Name, string MatProp, double T3, double T2, double Tf, double Tw, double T2b, double Tfb, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "I", T3, T2, Tf, Tw, T2b, Tfb);
            }

            int cPropFrame.SetPipe(string Name, string MatProp, double T3, double TW, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Pipe", T3, TW);
            }

            int cPropFrame.SetRectangle(string Name, string MatProp, double T3, double T2, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Rectangular", T3, T2);
            }

            int cPropFrame.SetTee(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Tee", T3, T2, Tf, Tw);
            }

            int cPropFrame.SetTube(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color, string Notes, string GUID)
            {
                return FrameSection(Name, MatProp, "Box", T3, T2, Tf, Tw);
            }

            int cPropFrame.SetModifiers(string Name, ref double[] Value)
            {
                if (Value == null || Value.Length < 8) return 1;
                return Assign("SectionModifiers", Name, true, Copy(Value));
            }

            int cPropFrame.SetRebarBeam(string Name, string MatPropLong, string MatPropConfine, double CoverTop, double CoverBot, double TopLeftArea, double TopRightArea, double BotLeftArea, double BotRightArea)
            {
                return Assign("SectionRebar", Name, true, "Beam", MatPropLong, MatPropConfine, CoverTop, CoverBot, TopLeftArea, TopRightArea, BotLeftArea, BotRightArea);
            }

            int cPropFrame.SetRebarColumn(string Name, string MatPropLong, string MatPropConfine, int Pattern, int ConfineType, double Cover, int NumberCBars, int NumberR3Bars, int NumberR2Bars, string RebarSize, string TieSize, double TieSpacingLongit, int Number2DirTieBars, int Number3DirTieBars, bool ToBeDesigned)
            {
                return Assign("SectionRebar", Name, true, "Column", MatPropLong, MatPropConfine, Pattern, ConfineType, Cover, NumberCBars, NumberR3Bars, NumberR2Bars,
                    RebarSize, TieSize, TieSpacingLongit, Number2DirTieBars, Number3DirTieBars, ToBeDesigned);
            }

            int cPropLineSpring.SetLineSpringProp(string Name, double U1, double U2, double U3, double R1, int NonlinearOption2, int NonlinearOption3, int color, string notes, string iGUID)
            {
                if (string.IsNullOrEmpty(Name)) return 1;
                _lineSprings.Add(Name);
                return Assign("LineSpringProp", Name, true, U1, U2, U3, R1, NonlinearOption2, NonlinearOption3);
            }

            int cPropPointSpring.SetPointSpringProp(string Name, int SpringOption, ref double[] k, string CSys, string SoilProfile, string Footing, double Period, int color, string notes, string iGUID)
            {
                if (string.IsNullOrEmpty(Name) || (SpringOption == 1 && (k == null || k.Length < 6))) return 1;
                _pointSprings.Add(Name);
                return Assign("PointSpringProp", Name, true, SpringOption, Copy(k), CSys);
            }

            private bool IsMaterial(string name, eMatType type)
            {
                eMatType t;
                return name != null && _materials.TryGetValue(name, out t) && t == type;
            }

            int cPropMaterial.SetMaterial(string Name, eMatType MatType, int Color, string Notes, string GUID)
            {
                if (string.IsNullOrEmpty(Name)) return 1;
                _materials[Name] = MatType;
                return 0;
            }

            private int MaterialAssign(string kind, string name, params object[] values)
            {
                if (name == null || !_materials.ContainsKey(name)) return 1;
                return Assign(kind, name, true, values);
            }

            int cPropMaterial.SetMPIsotropic(string Name, double E, double U, double A, double Temp)
            {
                return MaterialAssign("MaterialMechanical", Name, "Isotropic", E, U, A, Temp);
            }

            int cPropMaterial.SetMPUniaxial(string Name, double E, double A, double Temp)
            {
                return MaterialAssign("MaterialMechanical", Name, "Uniaxial", E, A, Temp);
            }

            int cPropMaterial.SetOConcrete_1(string Name, double Fc, bool IsLightweight, double FcsFactor, int SSType, int SSHysType, double StrainAtFc, double StrainUltimate, double FinalSlope, double FrictionAngle, double DilatationalAngle, double Temp)
            {
                if (!IsMaterial(Name, eMatType.Concrete)) return 1;
                return MaterialAssign("MaterialDesign", Name, Fc, IsLightweight, FcsFactor, SSType, SSHysType, StrainAtFc, StrainUltimate, FinalSlope, FrictionAngle, DilatationalAngle, Temp);
            }

            int cPropMaterial.SetORebar_1(string Name, double Fy, double Fu, double EFy, double EFu, int SSType, int SSHysType, double StrainAtHardening, double StrainUltimate, double FinalSlope, bool UseCaltransSSDefaults, double Temp)
            {
                if (!IsMaterial(Name, eMatType.Rebar)) return 1;
                return MaterialAssign("MaterialDesign", Name, Fy, Fu, EFy, EFu, SSType, SSHysType, StrainAtHardening, StrainUltimate, FinalSlope, UseCaltransSSDefaults, Temp);
            }

            int cPropMaterial.SetOSteel_1(string Name, double Fy, double Fu, double EFy, double EFu, int SSType, int SSHysType, double StrainAtHardening, double StrainAtMaxStress, double StrainAtRupture, double FinalSlope, double Temp)
            {
                if (!IsMaterial(Name, eMatType.Steel)) return 1;
                return MaterialAssign("MaterialDesign", Name, Fy, Fu, EFy, EFu, SSType, SSHysType, StrainAtHardening, StrainAtMaxStress, StrainAtRupture, FinalSlope, Temp);
            }

            int cPropMaterial.SetWeightAndMass(string Name, int MyOption, double Value, double Temp)
            {
                if (MyOption != 1 && MyOption != 2) return 1;
                return MaterialAssign("MaterialWeightMass", Name, MyOption, Value, Temp);
            }

            #endregion

            #region diaphragms, loads, combinations

            int cDiaphragm.SetDiaphragm(string Name, bool SemiRigid)
            {
                if (string.IsNullOrEmpty(Name)) return 1;
                _diaphragms.Add(Name);
                return Assign("Diaphragm", Name, true, SemiRigid);
            }

            int cLoadCases.Delete(string Name)
            {
                return Name != null && _loadCases.Remove(Name) ? 0 : 1;
            }

            int cLoadPatterns.Delete(string Name)
            {
                if (Name == null || !_loadPatterns.Remove(Name)) return 1;
                // The pattern's own load case goes with it.
                _loadCases.Remove(Name);
                return 0;
            }

            int cCombo.Add(string Name, int ComboType)
            {
                if (string.IsNullOrEmpty(Name) || _combos.ContainsKey(Name) || ComboType < 0 || ComboType > 4) return 1;
                _combos[Name] = new List<KeyValuePair<string, double>>();
                return Assign("ComboType", Name, true, ComboType);
            }

            /// <summary>
            /// CNameType is never read, so a load case and a combination of the same name are not
            /// told apart. CName is also not checked against the defined cases or combinations.
            /// </summary>
            int cCombo.SetCaseList(string Name, ref eCNameType CNameType, string CName, double SF)
            {
                List<KeyValuePair<string, double>> cases;
                if (Name == null || !_combos.TryGetValue(Name, out cases) || string.IsNullOrEmpty(CName)) return 1;
                // An entry already in the list gets the new scale factor.
                cases.RemoveAll(c => c.Key == CName);
                cases.Add(new KeyValuePair<string, double>(CName, SF));
                return 0;
            }

            #endregion
        }
    }
}
