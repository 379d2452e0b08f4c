/*
 * Defines model records for stories, grid lines, grid points and load patterns, plus the seismic
 * parameter sets a load pattern carries. Grid lines and points offer short alias properties that
 * read and write the same backing properties as their longer names. A load pattern keeps two
 * parallel sets of state: its load factor rows with a Temp copy, and each quake parameter object
 * with a Draft twin. Both the pattern and the quake classes expose private or get-only lists
 * through facades built in their constructors, often with lambdas that select one field of a row.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralStory : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Elevation { get; set; }
        public double Height { get; set; }
        public bool IsBase { get; set; }
    }

    /// <summary>
    /// Stores each endpoint in several forms: real coordinates as double, 2d and 3d values as int,
    /// and elevation values as float.
    /// </summary>
    public class StructuralGridLine : IStructuralEntity
    {
        public int Index { get; set; }

        public int XOrY { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Distance { get; set; }

        public double X1Real { get; set; }
        public double Y1Real { get; set; }
        public double X2Real { get; set; }
        public double Y2Real { get; set; }

        public int X12d { get; set; }
        public int X22d { get; set; }
        public int Y12d { get; set; }
        public int Y22d { get; set; }

        public float X1elev { get; set; }
        public float X2elev { get; set; }
        public float Y1elev { get; set; }
        public float Y2elev { get; set; }

        public int X13d { get; set; }
        public int X23d { get; set; }
        public int Y13d { get; set; }
        public int Y23d { get; set; }

        /// <summary>
        /// Set explicitly to 0, the same value an int gets by default.
        /// </summary>
        public int Visible { get; set; } = 0;

        /// <summary>
        /// These aliases have no storage of their own: setting AxisOrientation changes XOrY and
        /// setting X1 changes X1Real, so the two names can never disagree.
        /// </summary>
        public int AxisOrientation { get => XOrY; set => XOrY = value; }
        public double X1 { get => X1Real; set => X1Real = value; }
        public double Y1 { get => Y1Real; set => Y1Real = value; }
        public double X2 { get => X2Real; set => X2Real = value; }
        public double Y2 { get => Y2Real; set => Y2Real = value; }
    }

    /// <summary>
    /// Each representation pairs its coordinates with its own name string; Name2d, Nameelev and
    /// Name3d start empty and are not derived from Name.
    /// </summary>
    public class StructuralGridPoint : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;

        public double XReal { get; set; }
        public double YReal { get; set; }
        public double ZReal { get; set; }

        public int X2d { get; set; }
        public int Y2d { get; set; }

        public string Name2d { get; set; } = string.Empty;

        public int Xelev { get; set; }
        public int Yelev { get; set; }

        public string Nameelev { get; set; } = string.Empty;

        public int X3d { get; set; }
        public int Y3d { get; set; }

        public string Name3d { get; set; } = string.Empty;

        /// <summary>
        /// Aliases that read and write XReal, YReal and ZReal directly, adding no separate state.
        /// </summary>
        public double X { get => XReal; set => XReal = value; }
        public double Y { get => YReal; set => YReal = value; }
        public double Z { get => ZReal; set => ZReal = value; }
    }

    public class StructuralLoadFactorRow
    {
        public double Scale { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class StructuralLoadPattern : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public double SelfWeight { get; set; }
        public int Exists { get; set; }
        public string Type { get; set; } = string.Empty;
        public string AutoLateral { get; set; } = string.Empty;
        /// <summary>
        /// NumberRow is stored apart from LoadFactorRows.Count, and nothing here keeps the two
        /// equal.
        /// </summary>
        public int NumberRow { get; set; }
        public List<StructuralLoadFactorRow> LoadFactorRows { get; } = new List<StructuralLoadFactorRow>();
        public LoadFactorRowNameFacade LoadName { get; }
        public LoadFactorRowScaleFacade ScaleFactor { get; }
        /// <summary>
        /// The Temp members form a second, independent set: LoadFactorRowsTemp is its own list with
        /// its own facades, so edits there leave LoadFactorRows untouched. Nothing in this class
        /// copies between the two sets.
        /// </summary>
        public string NameTemp { get; set; } = string.Empty;
        public string TypeTemp { get; set; } = string.Empty;
        public int NumberRowTemp { get; set; }
        public List<StructuralLoadFactorRow> LoadFactorRowsTemp { get; } = new List<StructuralLoadFactorRow>();
        public LoadFactorRowNameFacade LoadNameTemp { get; }
        public LoadFactorRowScaleFacade ScaleFactorTemp { get; }

        private readonly List<double> _vbase = new List<double>();
        private readonly List<double> _storyWeight = new List<double>();
        private readonly List<double> _diaphEccX = new List<double>();
        private readonly List<double> _diaphEccY = new List<double>();
        /// <summary>
        /// Outer list indexed by direction; the constructor fills it with exactly six empty inner
        /// lists before the FS facade is created.
        /// </summary>
        private readonly List<List<double>> _fsByDirection = new List<List<double>>();

        public double Cs { get; set; }
        public double Csmin { get; set; }
        public double Csmax { get; set; }
        /// <summary>
        /// Vbase and StoryWeight pass 6 to their facades while DiaphECCX and DiaphECCY pass 0;
        /// changing one argument affects only that facade.
        /// </summary>
        public StructuralLegacyDouble0DFacade Vbase { get; }
        public StructuralLegacyDouble0DFacade StoryWeight { get; }
        public StructuralLegacyDouble0DFacade DiaphECCX { get; }
        public StructuralLegacyDouble0DFacade DiaphECCY { get; }
        public LoadPatternStoryForceMatrixFacade FS { get; }
        public double TotalWeight { get; set; }

        /// <summary>
        /// Each quake parameter type appears twice, as a main and a Draft instance. They are
        /// separate objects created with the pattern, and the get-only properties keep either from
        /// being replaced.
        /// </summary>
        public StructuralQuakeAsce Asce { get; } = new StructuralQuakeAsce();
        public StructuralQuakeAsce DraftAsce { get; } = new StructuralQuakeAsce();
        public StructuralQuakeUbc Ubc { get; } = new StructuralQuakeUbc();
        public StructuralQuakeUbc DraftUbc { get; } = new StructuralQuakeUbc();
        public StructuralQuakeUserCoeff UserCoeff { get; } = new StructuralQuakeUserCoeff();
        public StructuralQuakeUserCoeff DraftUserCoeff { get; } = new StructuralQuakeUserCoeff();
        public StructuralQuakeUserLoads UserLoads { get; } = new StructuralQuakeUserLoads();
        public StructuralQuakeUserLoads DraftUserLoads { get; } = new StructuralQuakeUserLoads();
        public StructuralQuakeEuro Euro { get; } = new StructuralQuakeEuro();
        public StructuralQuakeEuro DraftEuro { get; } = new StructuralQuakeEuro();

        public StructuralLoadPattern()
        {
            LoadName = new LoadFactorRowNameFacade(LoadFactorRows);
            ScaleFactor = new LoadFactorRowScaleFacade(LoadFactorRows);
            LoadNameTemp = new LoadFactorRowNameFacade(LoadFactorRowsTemp);
            ScaleFactorTemp = new LoadFactorRowScaleFacade(LoadFactorRowsTemp);
            Vbase = new StructuralLegacyDouble0DFacade(_vbase, 6);
            StoryWeight = new StructuralLegacyDouble0DFacade(_storyWeight, 6);
            DiaphECCX = new StructuralLegacyDouble0DFacade(_diaphEccX, 0);
            DiaphECCY = new StructuralLegacyDouble0DFacade(_diaphEccY, 0);
            // Must run before FS is built, so the facade receives an outer list already holding
            // six inner lists at indexes 0 to 5.
            for (int dir = 0; dir < 6; dir++) _fsByDirection.Add(new List<double>());
            FS = new LoadPatternStoryForceMatrixFacade(_fsByDirection);
        }
    }

    public class StructuralQuakeAsceEccRow
    {
        public int StoryName { get; set; }
        public int DiaphragmName { get; set; }
        public double EccX { get; set; }
        public double EccY { get; set; }
    }

    public class StructuralQuakeAsce
    {
        public int ReqCode { get; set; }

        /// <summary>
        /// Reachable only through Dir; DirNum is a separate integer that this class never links to
        /// the list.
        /// </summary>
        private readonly List<int> _dir = new List<int>();
        public StructuralLegacyInt0DFacade Dir { get; }
        public int DirNum { get; set; }

        private readonly List<double> _ecc = new List<double>();
        public StructuralLegacyDouble1DFacade Ecc { get; }

        public double Ss { get; set; }
        public double S1 { get; set; }
        public double TL { get; set; }
        public double Fa { get; set; }
        public double Fv { get; set; }
        public double SDS { get; set; }
        public double SD1 { get; set; }
        public double R { get; set; }
        public double O { get; set; }
        public double cd { get; set; }
        public double I { get; set; }
        public string Siteclass { get; set; } = string.Empty;
        public int TStory { get; set; }
        public int BStory { get; set; }
        public int TheselectedPeriod { get; set; }
        public int TheselectedCt { get; set; }
        public int TheselectedCt1 { get; set; }
        public double TA { get; set; }
        public int TModeindex { get; set; }
        public int Overwrite { get; set; }
        /// <summary>
        /// Each row's four fields are exposed as the columns StoryNameECC, DiapNameECC, EccX and
        /// EccY. ECCCount is kept separately and is not updated from EccRows.
        /// </summary>
        public List<StructuralQuakeAsceEccRow> EccRows { get; } = new List<StructuralQuakeAsceEccRow>();
        public QuakeAsceEccRowIntFieldFacade StoryNameECC { get; }
        public QuakeAsceEccRowIntFieldFacade DiapNameECC { get; }
        public QuakeAsceEccRowDoubleFieldFacade EccX { get; }
        public QuakeAsceEccRowDoubleFieldFacade EccY { get; }
        public int ECCCount { get; set; }

        public StructuralQuakeAsce()
        {
            // Dir passes 6 and Ecc passes 0 to their facades. Each ECC column facade gets lambdas
            // choosing one row field: the two int fields go through the int facade type and the
            // two double fields through the double one.
            Dir = new StructuralLegacyInt0DFacade(_dir, 6);
            Ecc = new StructuralLegacyDouble1DFacade(_ecc, 0);
            StoryNameECC = new QuakeAsceEccRowIntFieldFacade(EccRows, r => r.StoryName, (r, v) => r.StoryName = v);
            DiapNameECC = new QuakeAsceEccRowIntFieldFacade(EccRows, r => r.DiaphragmName, (r, v) => r.DiaphragmName = v);
            EccX = new QuakeAsceEccRowDoubleFieldFacade(EccRows, r => r.EccX, (r, v) => r.EccX = v);
            EccY = new QuakeAsceEccRowDoubleFieldFacade(EccRows, r => r.EccY, (r, v) => r.EccY = v);
        }
    }

    public class StructuralQuakeUbc
    {
        public double Ca { get; set; }
        public double Cv { get; set; }
        public double Ct { get; set; }
        public double SiteZ { get; set; }
        public double SiteDist { get; set; }
        public double Na { get; set; }
        public double Nv { get; set; }
        public int SiteCoeff { get; set; }
        public int SiteNsource { get; set; }
        public string SourceType { get; set; } = string.Empty;
        private readonly List<double> _ft = new List<double>();
        /// <summary>
        /// Only Ft exposes the private _ft list; its facade is built in the constructor with the
        /// argument 6.
        /// </summary>
        public StructuralLegacyDouble0DFacade Ft { get; }

        public StructuralQuakeUbc()
        {
            Ft = new StructuralLegacyDouble0DFacade(_ft, 6);
        }
    }

    /// <summary>
    /// Two plain coefficients with no backing lists or facades.
    /// </summary>
    public class StructuralQuakeUserCoeff
    {
        public double C { get; set; }
        public double K { get; set; }
    }

    public class StructuralQuakeUserLoadRow
    {
        public double ForceX { get; set; }
        public double ForceY { get; set; }
        public double MomentZ { get; set; }
        public int Diaphragm { get; set; }
        public double NormalX { get; set; }
        public double NormalY { get; set; }
    }

    public class StructuralQuakeUserLoads
    {
        /// <summary>
        /// Holds one record per entry, and the six FS properties are column facades built over this
        /// list, each with lambdas for one field. Diaphragm is the only int field, so FSDiaph alone
        /// uses the int facade type.
        /// </summary>
        public List<StructuralQuakeUserLoadRow> Rows { get; } = new List<StructuralQuakeUserLoadRow>();
        public QuakeUserLoadDoubleFieldFacade FSX { get; }
        public QuakeUserLoadDoubleFieldFacade FSY { get; }
        public QuakeUserLoadDoubleFieldFacade FSMz { get; }
        public QuakeUserLoadIntFieldFacade FSDiaph { get; }
        public QuakeUserLoadDoubleFieldFacade FSNx { get; }
        public QuakeUserLoadDoubleFieldFacade FSNy { get; }
        /// <summary>
        /// Stored on its own; nothing in this class sets Applied from Rows.
        /// </summary>
        public int Applied { get; set; }

        public StructuralQuakeUserLoads()
        {
            FSX = new QuakeUserLoadDoubleFieldFacade(Rows, r => r.ForceX, (r, v) => r.ForceX = v);
            FSY = new QuakeUserLoadDoubleFieldFacade(Rows, r => r.ForceY, (r, v) => r.ForceY = v);
            FSMz = new QuakeUserLoadDoubleFieldFacade(Rows, r => r.MomentZ, (r, v) => r.MomentZ = v);
            FSDiaph = new QuakeUserLoadIntFieldFacade(Rows, r => r.Diaphragm, (r, v) => r.Diaphragm = v);
            FSNx = new QuakeUserLoadDoubleFieldFacade(Rows, r => r.NormalX, (r, v) => r.NormalX = v);
            FSNy = new QuakeUserLoadDoubleFieldFacade(Rows, r => r.NormalY, (r, v) => r.NormalY = v);
        }
    }

    /// <summary>
    /// Plain values with no lists or facades; strings start empty and numbers at zero.
    /// </summary>
    public class StructuralQuakeEuro
    {
        public string Country { get; set; } = string.Empty;
        public string GroundType { get; set; } = string.Empty;
        public double GroundAcc { get; set; }
        public int SpectrumType { get; set; }
        public double SoilFactor { get; set; }
        public double SpectrumTb { get; set; }
        public double SpectrumTc { get; set; }
        public double SpectrumTd { get; set; }
        public double Beta { get; set; }
        public double q { get; set; }
        public double Lambda { get; set; }
    }
}
