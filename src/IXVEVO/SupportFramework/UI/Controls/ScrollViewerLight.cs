using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>
    /// The page scroll viewer that inner controls pass their wheel scrolling up to.
    /// </summary>
    public class ScrollViewerLight : ScrollViewer
    {
    }
}
