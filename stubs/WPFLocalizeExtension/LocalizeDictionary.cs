// Stand-in for WPFLocalizeExtension (not served): the LocalizeDictionary members the program calls.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Holds the culture for which LocExtension resolves its keys.
    /// </summary>
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Whether the invariant culture counts among the offered cultures. Nothing here lists
        /// them, and resolution always falls back to the neutral resources, so it is only kept.
        /// </summary>
        public bool IncludeInvariantCulture { get; set; } = true;
    }
}
