/*
 * Resolves localized text through WPFLocalizeExtension, reading general strings and report strings
 * from two separate resource dictionaries under one shared lock. A key that cannot be resolved is
 * returned unchanged, so a missing entry shows its key instead of null.
 */
using WPFLocalizeExtension.Extensions;

namespace AbpiMdApp
{
    public static class Localization
    {
        // dummy object for locking purposes
        public static object localizationLockObject = new object();

        public static string Get(string key)
        {
            lock (Localization.localizationLockObject)
            {
                // The key is prefixed with assembly and dictionary names; for example, "Address"
                // becomes "PelraDex:Strings:Address".
                LocExtension l = new LocExtension("PelraDex:Strings:" + key);
                string result;
                l.ResolveLocalizedValue(out result);
                if (null == result)
                    return key;
                return result;
            }
        }

        public static class Reports
        {
            public static string Get(string key)
            {
                lock (Localization.localizationLockObject)
                {
                    LocExtension l = new LocExtension("PelraDex:Reports:" + key);
                    string result;
                    l.ResolveLocalizedValue(out result);
                    if (null == result)
                        return key;
                    return result;
                }
            }
        }
    }
}
