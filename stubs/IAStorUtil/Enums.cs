// Stand-in for the enumerations of IAStorUtil, the suite's shared library, which can't be had
// here: only the members that the two parts name.
namespace IAStorUtil
{
    /// <summary>
    /// How serious a storage event is; the tray program picks the balloon icon from it.
    /// </summary>
    public enum EventSeverity
    {
        Error,
        Informational,
        Warning
    }
}
