// Stand-in for the table converters of IAStorUtil, the suite's shared library, which can't be had
// here: a table's values as display text. Only English text is held.
using System.Globalization;

namespace IAStorUtil.TableConverters
{
    public static class NvcacheTableConverters
    {
        /// <summary>
        /// The cache mode of the table as display text; the culture is not consulted, since only
        /// English is held.
        /// </summary>
        public static string GetCacheModeString(NVCacheTable table, CultureInfo culture)
        {
            switch (table.NvcacheMode)
            {
                case NVCacheMode.Enabled:
                    return "Enabled";

                case NVCacheMode.EnableInProgress:
                    return "Enabling";

                case NVCacheMode.DisableInProgress:
                    return "Disabling";

                default:
                    return "Disabled";
            }
        }
    }
}
