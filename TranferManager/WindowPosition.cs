using System.Drawing;
using System.Windows.Forms;

namespace TranferManager
{
    /// <summary>
    /// Saved state and normal (restored) bounds of a window.
    /// </summary>
    public class WindowPosition
    {
        public FormWindowState State { get; set; }

        public Rectangle Position { get; set; }
    }
}
