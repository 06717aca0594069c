using Dms;

namespace CivilDataShortcut
{
    /// <summary>
    /// Holds the client of the document management system that the shortcuts' documents live in.
    /// </summary>
    internal static class WDManager
    {
        public static readonly DmsClient Dms = new DmsClient();
    }
}
