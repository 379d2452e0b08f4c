/*
 * Treats the product as activated when both registration strings in Myglobals are at least ten
 * characters long and equal in length.
 */
namespace MIBEZO.Licensing
{
    public static class LegacyActivation
    {
        public static bool IsActivated()
        {
            string m = Myglobals.Myregister ?? "";
            string a = Myglobals.AMSregister ?? "";
            return m.Length >= 10 && a.Length >= 10 && m.Length == a.Length;
        }
    }
}
