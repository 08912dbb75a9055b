/*
 * Extends the pen interface with read-only properties describing an attached display: names,
 * identifiers, state, orientation and bounds.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// ComVisible(false) keeps this interface hidden from COM clients.
    /// </summary>
    [ComVisible(false)]
    public interface IGemView : IDigitalPen
    {
        string DisplayName { get; }

        string DisplayDescription { get; }

        string DisplayID { get; }

        string DisplayRegistryKey { get; }

        DisplayState DisplayState { get; }

        DisplayOrientation DisplayOrientation { get; }

        Rectangle DisplayBounds { get; }

        Rectangle DisplayWorkingArea { get; }
    } // ends interface IGemView {}

} // ends namespace SollaRix
