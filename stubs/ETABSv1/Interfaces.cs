// Stand-in for the ETABS API (ETABSv1): the program object, the model object and the parts of
// the model that MIBEZO calls, with the API's signatures. All methods return 0 on success.
namespace ETABSv1
{
    /// <summary>
    /// The ETABS API's cOAPI also declares ApplicationExit and other members. This interface has
    /// only SapModel and the no-argument ApplicationStart, so code using it can start the program
    /// but not close it.
    /// </summary>
    public interface cOAPI
    {
        cSapModel SapModel { get; }

        int ApplicationStart();
    }

    /// <summary>
    /// The API's cSapModel also offers Analyze, Results, SetPresentUnits and more. Only these
    /// members are declared here, so a model can be built and edited through this interface but not
    /// analysed or read back.
    /// </summary>
    public interface cSapModel
    {
        cAreaObj AreaObj { get; }
        cDatabaseTables DatabaseTables { get; }
        cDiaphragm Diaphragm { get; }
        cFile File { get; }
        cFrameObj FrameObj { get; }
        cLoadCases LoadCases { get; }
        cLoadPatterns LoadPatterns { get; }
        cPointObj PointObj { get; }
        cPropFrame PropFrame { get; }
        cPropLineSpring PropLineSpring { get; }
        cPropMaterial PropMaterial { get; }
        cPropPointSpring PropPointSpring { get; }
        cCombo RespCombo { get; }
        cView View { get; }

        int InitializeNewModel(eUnits Units = eUnits.kip_in_F);
    }

    public interface cAreaObj
    {
        int AddByCoord(int NumberPoints, ref double[] X, ref double[] Y, ref double[] Z, ref string Name, string PropName = "Default", string UserName = "", string CSys = "Global");
        int AddByPoint(int NumberPoints, ref string[] Point, ref string Name, string PropName = "Default", string UserName = "");
    }

    public interface cCombo
    {
        int Add(string Name, int ComboType);
        int SetCaseList(string Name, ref eCNameType CNameType, string CName, double SF);
    }

    public interface cDatabaseTables
    {
        int ApplyEditedTables(bool FillImportLog, ref int NumFatalErrors, ref int NumErrorMsgs, ref int NumWarnMsgs, ref int NumInfoMsgs, ref string ImportLog);
        int SetTableForEditingArray(string TableKey, ref int TableVersion, ref string[] FieldsKeysIncluded, int NumberRecords, ref string[] TableData);
    }

    public interface cDiaphragm
    {
        int SetDiaphragm(string Name, bool SemiRigid);
    }

    /// <summary>
    /// The API's cFile also has OpenFile and Save. Here only NewBlank is declared, so a model
    /// cannot be opened or saved through this interface.
    /// </summary>
    public interface cFile
    {
        int NewBlank();
    }

    public interface cFrameObj
    {
        int AddByPoint(string Point1, string Point2, ref string Name, string PropName = "Default", string UserName = "");
        int GetNameList(ref int NumberNames, ref string[] MyName);
        int GetPoints(string Name, ref string Point1, ref string Point2);
        int SetEndLengthOffset(string Name, bool AutoOffset, double Length1, double Length2, double RZ, eItemType ItemType = eItemType.Objects);
        int SetInsertionPoint(string Name, int CardinalPoint, bool Mirror2, bool StiffTransform, ref double[] Offset1, ref double[] Offset2, string CSys = "Local", eItemType ItemType = eItemType.Objects);
        int SetLoadDistributed(string Name, string LoadPat, int MyType, int Dir, double Dist1, double Dist2, double Val1, double Val2, string CSys = "Global", bool RelDist = true, bool Replace = true, eItemType ItemType = eItemType.Objects);
        int SetLoadPoint(string Name, string LoadPat, int MyType, int Dir, double Dist, double Val, string CSys = "Global", bool RelDist = true, bool Replace = true, eItemType ItemType = eItemType.Objects);
        int SetLocalAxes(string Name, double Ang, eItemType ItemType = eItemType.Objects);
        int SetModifiers(string Name, ref double[] Value, eItemType ItemType = eItemType.Objects);
        int SetReleases(string Name, ref bool[] II, ref bool[] JJ, ref double[] StartValue, ref double[] EndValue, eItemType ItemType = eItemType.Objects);
        int SetSection(string Name, string PropName, eItemType ItemType = eItemType.Objects, double SVarRelStartLoc = 0, double SVarTotalLength = 0);
        int SetSpringAssignment(string Name, string SpringProp, eItemType ItemType = eItemType.Objects);
    }

    /// <summary>
    /// The API's cLoadCases has many more members for defining cases; this stub declares only
    /// Delete.
    /// </summary>
    public interface cLoadCases
    {
        int Delete(string Name);
    }

    /// <summary>
    /// The API's cLoadPatterns also has Add for creating patterns; this stub declares only Delete,
    /// so patterns can be removed but not created through it.
    /// </summary>
    public interface cLoadPatterns
    {
        int Delete(string Name);
    }

    public interface cPointObj
    {
        int AddCartesian(double X, double Y, double Z, ref string Name, string UserName = "", string CSys = "Global", bool MergeOff = false, int MergeNumber = 0);
        int SetDiaphragm(string Name, eDiaphragmOption DiaphragmOption, string DiaphragmName = "");
        int SetLoadDispl(string Name, string LoadPat, ref double[] Value, bool Replace = false, string CSys = "Local", eItemType ItemType = eItemType.Objects);
        int SetLoadForce(string Name, string LoadPat, ref double[] Value, bool Replace = false, string CSys = "Global", eItemType ItemType = eItemType.Objects);
        int SetMass(string Name, ref double[] M, eItemType ItemType = eItemType.Objects, bool IsLocalCSys = true, bool Replace = false);
        int SetRestraint(string Name, ref bool[] Value, eItemType ItemType = eItemType.Objects);
        int SetSpringAssignment(string Name, string SpringProp, eItemType ItemType = eItemType.Objects);
    }

    public interface cPropFrame
    {
        int SetAngle(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color = -1, string Notes = "", string GUID = "");
        int SetChannel(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color = -1, string Notes = "", string GUID = "");
        int SetCircle(string Name, string MatProp, double T3, int Color = -1, string Notes = "", string GUID = "");
        int SetGeneral(string Name, string MatProp, double T3, double T2, double Area, double As2, double As3, double Torsion, double I22, double I33, double S22, double S33, double Z22, double Z33, double R22, double R33, int Color = -1, string Notes = "", string GUID = "");
        int SetISection(string Name, string MatProp, double T3, double T2, double Tf, double Tw, double T2b, double Tfb, int Color = -1, string Notes = "", string GUID = "");
        int SetModifiers(string Name, ref double[] Value);
        int SetPipe(string Name, string MatProp, double T3, double TW, int Color = -1, string Notes = "", string GUID = "");
        int SetRectangle(string Name, string MatProp, double T3, double T2, int Color = -1, string Notes = "", string GUID = "");
        int SetTee(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color = -1, string Notes = "", string GUID = "");
        int SetTube(string Name, string MatProp, double T3, double T2, double Tf, double Tw, int Color = -1, string Notes = "", string GUID = "");
        int SetRebarBeam(string Name, string MatPropLong, string MatPropConfine, double CoverTop, double CoverBot, double TopLeftArea, double TopRightArea, double BotLeftArea, double BotRightArea);
        int SetRebarColumn(string Name, string MatPropLong, string MatPropConfine, int Pattern, int ConfineType, double Cover, int NumberCBars, int NumberR3Bars, int NumberR2Bars, string RebarSize, string TieSize, double TieSpacingLongit, int Number2DirTieBars, int Number3DirTieBars, bool ToBeDesigned);
    }

    public interface cPropLineSpring
    {
        int SetLineSpringProp(string Name, double U1, double U2, double U3, double R1, int NonlinearOption2, int NonlinearOption3, int color = 0, string notes = "", string iGUID = "");
    }

    public interface cPropMaterial
    {
        int SetMaterial(string Name, eMatType MatType, int Color = -1, string Notes = "", string GUID = "");
        int SetMPIsotropic(string Name, double E, double U, double A, double Temp = 0);
        int SetMPUniaxial(string Name, double E, double A, double Temp = 0);
        int SetOConcrete_1(string Name, double Fc, bool IsLightweight, double FcsFactor, int SSType, int SSHysType, double StrainAtFc, double StrainUltimate, double FinalSlope, double FrictionAngle = 0, double DilatationalAngle = 0, double Temp = 0);
        int SetORebar_1(string Name, double Fy, double Fu, double EFy, double EFu, int SSType, int SSHysType, double StrainAtHardening, double StrainUltimate, double FinalSlope, bool UseCaltransSSDefaults, double Temp = 0);
        int SetOSteel_1(string Name, double Fy, double Fu, double EFy, double EFu, int SSType, int SSHysType, double StrainAtHardening, double StrainAtMaxStress, double StrainAtRupture, double FinalSlope, double Temp = 0);
        int SetWeightAndMass(string Name, int MyOption, double Value, double Temp = 0);
    }

    public interface cPropPointSpring
    {
        int SetPointSpringProp(string Name, int SpringOption, ref double[] k, string CSys = "", string SoilProfile = "", string Footing = "", double Period = 0, int color = 0, string notes = "", string iGUID = "");
    }

    public interface cView
    {
        int RefreshView(int Window = 0, bool Zoom = true);
    }
}
