// Stand-ins for the host's drawn controls (GDIControlLib.Controls), which can't be had here:
// plain WinForms controls with the members the plug-in's designers set.
using System.Windows.Forms;

namespace GDIControlLib.Controls
{
    public class RoundPanel : Panel
    {
        /// <summary>
        /// The corner radius of the skin's frame.
        /// </summary>
        public int Radius { get; set; }
    }

    public class FadeButton : Button
    {
    }
}
