using System.Globalization;
using System.Resources;

namespace ODMAManagedArx
{
    /// <summary>
    /// The plug-in's strongly typed resources (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("ODMAManagedArx.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// The culture that resources are looked up for.
        /// </summary>
        internal static CultureInfo Culture { get; set; }
    }
}
