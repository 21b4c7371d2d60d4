using System.Windows.Forms;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// Raised with no arguments; handlers read the selected node from the combo box itself.
    /// </summary>
    public delegate void NodeSelectEventHandler();

    /// <summary>
    /// Комбобокс с выпадающим деревом
    /// </summary>
    public class ComboBoxTree : ComboBox
    {
        private readonly TreeView treeView = new TreeView();
        private TreeNode selectedNode;

        /// <summary>выбор элемента дерева</summary>
        public event NodeSelectEventHandler AfterSelectNode;

        /// <summary>элементы дерева</summary>
        public TreeNodeCollection Nodes
        {
            get { return treeView.Nodes; }
        }

        /// <summary>выбранный элемент</summary>
        public TreeNode SelectedNode
        {
            get { return selectedNode; }
            set
            {
                selectedNode = value;
                if (AfterSelectNode != null)
                    AfterSelectNode();
            }
        }
    }
}
