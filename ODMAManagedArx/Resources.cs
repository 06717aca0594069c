using System.Globalization;

namespace ODMAManagedArx
{
    /// <summary>
    /// The plug-in's resources.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The culture that resources are looked up for.
        /// </summary>
        internal static CultureInfo Culture { get; set; }
    }
}
