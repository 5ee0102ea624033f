using System.Windows.Forms;

namespace TranferManager
{
    /// <summary>
    /// Base of user controls that carry their own resources: on a language change
    /// Program.ChangeControlsLang reads the texts of their children from the control's resources,
    /// not from the form's.
    /// </summary>
    public class LocalizedControl : UserControl
    {
    }
}
