using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// Raised with no arguments; handlers read the selected node from the combo box itself.
    /// </summary>
    public delegate void NodeSelectEventHandler();

    /// <summary>
    /// Комбобокс с выпадающим деревом: выбор элемента закрывает дерево, показывает текст элемента
    /// и вызывает AfterSelectNode
    /// </summary>
    public class ComboBoxTree : ComboBox
    {
        /// <summary>
        /// Дерево
        /// </summary>
        private readonly TreeView treeView = new TreeView();

        /// <summary>
        /// Окно выпадающего дерева
        /// </summary>
        private readonly Form dropDown = new Form();

        /// <summary>
        /// Выбранный элемент
        /// </summary>
        private TreeNode selectedNode;

        /// <summary>
        /// Выбор элемента дерева, щелчком или установкой SelectedNode
        /// </summary>
        public event NodeSelectEventHandler AfterSelectNode;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ComboBoxTree()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo box's own list stays closed; the tree is shown in its place.
            DropDownHeight = 1;

            treeView.Dock = DockStyle.Fill;
            treeView.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
            {
                dropDown.Hide();
                SelectedNode = e.Node;
            };
            treeView.LostFocus += delegate { dropDown.Hide(); };

            dropDown.FormBorderStyle = FormBorderStyle.None;
            dropDown.ShowInTaskbar = false;
            dropDown.StartPosition = FormStartPosition.Manual;
            dropDown.Controls.Add(treeView);
        }

        /// <summary>
        /// Элементы дерева
        /// </summary>
        public TreeNodeCollection Nodes
        {
            get { return treeView.Nodes; }
        }

        /// <summary>
        /// Выбранный элемент; установка показывает его текст и вызывает AfterSelectNode
        /// </summary>
        public TreeNode SelectedNode
        {
            get { return selectedNode; }
            set
            {
                selectedNode = value;
                treeView.SelectedNode = value;
                Items.Clear();
                if (value != null)
                {
                    Items.Add(value.Text);
                    SelectedIndex = 0;
                }
                if (AfterSelectNode != null)
                    AfterSelectNode();
            }
        }

        /// <summary>
        /// Показывает дерево под комбобоксом
        /// </summary>
        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            BeginInvoke((MethodInvoker)delegate
            {
                DroppedDown = false;
                dropDown.Bounds = new Rectangle(PointToScreen(new Point(0, Height)), new Size(Width, 300));
                treeView.ExpandAll();
                dropDown.Show(FindForm());
                treeView.Focus();
            });
        }
    }
}
