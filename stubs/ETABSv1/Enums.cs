// Stand-in for the ETABS API (ETABSv1): the enumerations MIBEZO uses, with the API's values.
namespace ETABSv1
{
    public enum eUnits
    {
        kip_in_F = 3,
        kN_m_C = 6,
    }

    public enum eItemType
    {
        Objects = 0,
    }

    public enum eMatType
    {
        Steel = 1,
        Concrete = 2,
        Rebar = 6,
    }

    public enum eCNameType
    {
        LoadCase = 0,
    }

    public enum eDiaphragmOption
    {
        DefinedDiaphragm = 3,
    }

    public enum eShellType
    {
        ShellThin = 1,
    }
}
