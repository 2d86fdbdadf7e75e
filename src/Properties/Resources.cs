using System.Resources;

namespace ObvoFen.Properties
{
    /// <summary>
    /// The app's string table, Resources.resx, with a file per further language beside it.
    /// </summary>
    internal class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("ObvoFen.Properties.Resources", typeof(Resources).Assembly);
    }
}
