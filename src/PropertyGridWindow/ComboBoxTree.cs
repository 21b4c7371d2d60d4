using System.Windows.Forms;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// Raised with no arguments; handlers read the selected node from the combo box itself.
    /// </summary>
    public delegate void NodeSelectEventHandler();
}
