/*
 * Two soil categories numbered from 1, so the default value 0 names neither.
 */
namespace MIBEZO.SeismicSP14
{
    public enum Sp14Soil
    {
        CategoryI_II = 1,
        CategoryIII_IV
    }
}
