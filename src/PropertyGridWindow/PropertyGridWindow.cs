/*
 * A user control that shows a property grid under a combo box whose drop-down is a tree of the
 * designed components, and keeps the grid, the tree and the designer's selection in step. The host
 * pushes state in through the Update...IfActive methods: the designer host gives the grid a site
 * and an events tab, the selectable components rebuild the tree, and the selected components go to
 * the grid. Picking a tree node sets the host's selection, while setting the grid's objects moves
 * the tree to the matching node. The inUpdate flag stops these internal tree changes from writing
 * back to the selection service. Name edits are checked as identifiers, and a form's new name is
 * copied to the surface's control info service.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System;
using Dorlalix.P5.Forms.Core.Host;
using Dorlalix.P5.Forms.Core.CodeDom;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// Окно PropertyGrid
    /// </summary>
    public class PropertyGridWindow : UserControl
    {
        /// <summary>
        /// Хост поверхности дизайнера
        /// </summary>
        private ForeNetDesignSurface hostSurface;

        /// <summary>
        /// Хост поверхности дизайнера
        /// </summary>
        public ForeNetDesignSurface HostSurface
        {
            get { return hostSurface; }
            set { hostSurface = value; }
        }

        /// <summary>
        /// Панель для расположения окна
        /// </summary>
        private Panel panel;

        /// <summary>
        /// Комбобокс с выпадающим деревом
        /// </summary>
        private ComboBoxTree comboBox;

        /// <summary>
        /// Хост отображаемого объекта
        /// </summary>
        private IDesignerHost host;

        /// <summary>
        /// Признак режима редактирования
        /// </summary>
        private Boolean inUpdate;

        /// <summary>
        /// Генератор кода
        /// </summary>
        private ForeNetCodeGenerator generator;

        /// <summary>
        /// PropertyGrid
        /// </summary>
        private PropertyGridForeNet propertyGrid;

        /// <summary>
        /// Элемент PropertyGrid
        /// </summary>
        public PropertyGridForeNet PropertyGrid
        {
            get
            {
                return propertyGrid;
            }
        }

        /// <summary>
        /// элемент дерева
        /// </summary>
        private TreeNode findNode;

        /// <summary>
        /// Конструктор
        /// </summary>
        public PropertyGridWindow()
        {
            panel = new Panel();
            panel.Dock = DockStyle.Fill;
            panel.Parent = this;

            propertyGrid = new PropertyGridForeNet();
            propertyGrid.Dock = DockStyle.Fill;
            propertyGrid.SelectedObjectsChanged +=
                new EventHandler(propertyGrid_SelectedObjectsChanged);
            propertyGrid.PropertyValueChanged +=
                new PropertyValueChangedEventHandler(propertyGrid_PropertyValueChanged);

            comboBox = new ComboBoxTree();
            comboBox.Dock = DockStyle.Top;
            comboBox.AfterSelectNode += 
                new NodeSelectEventHandler(comboBox_AfterSelect);

            // The grid is added before the combo box, so the top-docked combo box is laid out
            // first and the fill-docked grid takes the space left below it.
            panel.Controls.Add(propertyGrid);
            panel.Controls.Add(comboBox);
            Controls.Add(panel);
        }

        /// <summary>
        /// Коллекция элементов меню
        /// </summary>
        private ArrayList toolStripItems = new ArrayList();

        /// <summary>
        /// Коллекция колонок DataGridView
        /// </summary>
        private ArrayList gridViewItems = new ArrayList();

        /// <summary>
        /// Коллекция колонок ListView
        /// </summary>
        private ArrayList listViewItems = new ArrayList();

        /// <summary>
        /// Выбор элемента в дереве комбобокса
        /// </summary>
        private void comboBox_AfterSelect()
        {
            // Returns while inUpdate is set, so that moving the tree from SetDesignableObject or
            // SetSelectableObjects does not loop back into the selection service. It also returns
            // when no host is attached, because the selection service comes from the host.
            if (inUpdate || host == null)
                return;

            ISelectionService selectionService =
                (ISelectionService)host.GetService(typeof(ISelectionService));

            if (comboBox.SelectedNode != null)
            {
                // Each node's Tag holds the component it was built for, so picking a node selects
                // that component on the design surface.
                selectionService.SetSelectedComponents(
                    new object[] { comboBox.SelectedNode.Tag },
                    SelectionTypes.Auto);
            }
            else
            {
                // With no node picked, the grid is cleared under inUpdate first, and then the
                // designer selection is emptied.
                SetDesignableObject(null);
                selectionService.SetSelectedComponents(new object[0]);
            }
        }

        /// <summary>
        /// Изменение значения свойства
        /// </summary>
        /// <param name="s">вызывающий объект</param>
        /// <param name="e">параметры</param>
        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // The generator is created on the first property change and reused for every later
            // name check.
            if (generator == null)
                generator = new ForeNetCodeGenerator();

            // An invalid name is written back to the old value and does not reach the form class
            // name below.
            bool isNameProperty = e.ChangedItem.PropertyDescriptor.Name == "Name";

            //недопустимое имя - возвращаем прежнее значение
            if (isNameProperty && !generator.IsValidIdentifier((string)e.ChangedItem.Value))
                e.ChangedItem.PropertyDescriptor.SetValue(propertyGrid.SelectedObject, e.OldValue);

            else if (propertyGrid.SelectedObject is Form && isNameProperty)
            {
                // Only a valid new name of a Form gets here. It becomes the form class name in the
                // ForeNetHostControlInfo service of the surface, and nothing happens when that
                // service is not registered.
                ForeNetHostControlInfo controlInfo =
                    HostSurface.GetService(typeof(ForeNetHostControlInfo)) as ForeNetHostControlInfo;
                if (controlInfo != null)
                    controlInfo.FormClassName = (string)e.ChangedItem.Value;
            }
        }

        /// <summary>
        /// Изменение выбранных объектов
        /// </summary>
        /// <param name="sender">вызывающий объект</param>
        /// <param name="e">параметры</param>
        private void propertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
        {
            // Runs after every change of the grid's selected objects, whether it comes from this
            // control or from the grid itself.
            propertyGrid.ShowEvents(true);
        }

        /// <summary>
        /// Обновляет выбранные объекты
        /// </summary>
        /// <param name="selectedObjects">выбранные объекты</param>
        public void UpdateSelectedObjectIfActive(object[] selectedObjects)
        {
            // Null clears the grid but leaves the tree as it is. More than one object goes to
            // SelectedObjects and exactly one goes to SelectedObject. An empty array matches no
            // branch and leaves the grid unchanged.
            if (selectedObjects == null)
            {
                propertyGrid.SelectedObject = null;
            }
            else if (selectedObjects.Length > 1)
            {
                SetDesignableObjects(selectedObjects);
            }
            else if (selectedObjects.Length == 1)
            {
                SetDesignableObject(selectedObjects[0]);
            }
        }

        /// <summary>
        /// Обновляет хост
        /// </summary>
        /// <param name="host">хост</param>
        public void UpdateHostIfActive(IDesignerHost host)
        {
            // Passing the host that is already attached does nothing. Otherwise the old host is
            // detached, which clears the grid's site, before the new one is attached. Passing null
            // only detaches.
            if (this.host == host)
                return;

            if (this.host != null)
                RemoveHost();

            if (host != null)
                SetDesignerHost(host);
        }

        /// <summary>
        /// Обновляет поверхность дизайнера
        /// </summary>
        /// <param name="hostSurface">поверхность дизайнера</param>
        public void UpdateHostSurfaceIfActive(ForeNetDesignSurface hostSurface)
        {
            // The same pattern as for the host: an unchanged surface is ignored, and null only
            // drops the current one.
            if (this.hostSurface == hostSurface)
                return;

            if (this.hostSurface != null)
                RemoveHostSurface();

            if (hostSurface != null)
                SetDesignerHostSurface(hostSurface);
        }

        /// <summary>
        /// Обновляет список выбираемых объектов
        /// </summary>
        /// <param name="selectableObjects">объекты</param>
        public void UpdateSelectableIfActive(ICollection selectableObjects)
        {
            // The whole tree is rebuilt on every call, not merged with the previous contents.
            SetSelectableObjects(selectableObjects);
        }

        /// <summary>
        /// Устанавливает редактируемый объект
        /// </summary>
        /// <param name="obj">объект</param>
        private void SetDesignableObject(object obj)
        {
            // The flag wraps both the grid update and the tree sync. Setting comboBox.SelectedNode
            // raises AfterSelectNode, which must not push the selection back to the host.
            inUpdate = true;
            propertyGrid.SelectedObject = obj;
            SelectedObjectsChanged();
            inUpdate = false;
        }

        /// <summary>
        /// Устанавливает редактируемые объекты
        /// </summary>
        /// <param name="obj">объекты</param>
        private void SetDesignableObjects(object[] obj)
        {
            inUpdate = true;
            propertyGrid.SelectedObjects = obj;
            SelectedObjectsChanged();
            inUpdate = false;
        }

        /// <summary>
        /// Синхронизирует дерево с выбранными объектами
        /// </summary>
        private void SelectedObjectsChanged()
        {
            // Only a single selected object maps to a tree node. With none or several, the tree
            // shows no node. With one object that has no node, the tree keeps its current node.
            if (propertyGrid.SelectedObjects != null && propertyGrid.SelectedObjects.Length == 1)
            {
                if (comboBox.Nodes.Count > 0)
                {
                    // FindNodeByTag returns its match through this field, so the field is reset
                    // before each search to drop an earlier hit.
                    findNode = null;
                    FindNodeByTag(comboBox.Nodes, propertyGrid.SelectedObject);
                    if (findNode != null)
                        comboBox.SelectedNode = findNode;
                }
            }
            else
            {
                comboBox.SelectedNode = null;
            }
        }

        /// <summary>
        /// Ищет элемент дерева по объекту
        /// </summary>
        /// <param name="nodes">элементы дерева</param>
        /// <param name="obj">объект</param>
        private void FindNodeByTag(TreeNodeCollection nodes, object obj)
        {
            // Walks every node depth-first without stopping at a hit, comparing tags by reference,
            // so the last match in walk order is the one kept.
            foreach (TreeNode node in nodes)
            {
                if (node.Tag == obj)
                    findNode = node;
                FindNodeByTag(node.Nodes, obj);
            }
        }

        /// <summary>
        /// Устанавливает выбираемые объекты
        /// </summary>
        /// <param name="coll">объекты</param>
        private void SetSelectableObjects(ICollection coll)
        {
            inUpdate = true;
            // The finally block clears inUpdate even when building the tree throws, so later tree
            // picks still reach the selection service.
            try
            {
                AddItemsToComboBox(coll);
                // Rebuilding the tree ends with the first node selected. This call then moves the
                // tree to the grid's current object if that object has a node; for example, a
                // selected button replaces the form node that was picked first.
                SelectedObjectsChanged();
            }
            finally
            {
                inUpdate = false;
            }
        }

        /// <summary>
        /// Заполняет дерево комбобокса
        /// </summary>
        /// <param name="coll">объекты</param>
        private void AddItemsToComboBox(ICollection coll)
        {
            comboBox.SuspendLayout();
            comboBox.Nodes.Clear();

            if (coll != null)
            {
                // Starts as a copy of every object, and every visited item is removed from it
                // except the non-form controls skipped below. After the loop it therefore holds
                // only the controls that FillTree places under their parents.
                ArrayList controls = new ArrayList(coll);
                toolStripItems.Clear();
                gridViewItems.Clear();
                listViewItems.Clear();

                foreach (object item in coll)
                {
                    // Non-form controls wait in controls for FillTree. Strip items, grid columns
                    // and list columns are kept in lists so they can be attached under their
                    // owners. Every other component, the form included, becomes a top-level node.
                    if (!(item is Form) && item is Control)
                        continue;

                    if (item is ToolStripItem)
                        toolStripItems.Add(item);
                    else if (item is DataGridViewColumn)
                        gridViewItems.Add(item);
                    else if (item is ColumnHeader)
                        listViewItems.Add(item);
                    else
                    {
                        TreeNode node = new TreeNode();
                        // Each item must be an IComponent with a Site, because its site name is
                        // part of the node text, such as "button1 : System.Windows.Forms.Button".
                        node.Text = string.Format("{0} : {1}",
                            ((IComponent)item).Site.Name, item.GetType().ToString());
                        node.Tag = item;
                        comboBox.Nodes.Add(node);
                    }
                    controls.Remove(item);
                }

                // Child controls are attached only under the first top-level node. They show up
                // only when that node's Tag is a Control such as the form; otherwise FillTree
                // finds no parent and adds nothing.
                if (comboBox.Nodes.Count > 0)
                    FillTree(comboBox.Nodes[0], controls);
            }

            comboBox.ResumeLayout();

            // Selecting a node raises AfterSelectNode. When this runs from SetSelectableObjects,
            // inUpdate makes comboBox_AfterSelect return at once.
            if (comboBox.Nodes.Count > 0)
                comboBox.SelectedNode = comboBox.Nodes[0];
            else
                comboBox.SelectedNode = null;
        }

        /// <summary>
        /// Заполняет дерево дочерними элементами
        /// </summary>
        /// <param name="node">элемент дерева</param>
        /// <param name="list">элементы управления</param>
        private void FillTree(TreeNode node, ArrayList list)
        {
            // Each call scans the whole list for the direct children of this node's control, adds
            // a node for each of them along with the items they own, and then recurses into the
            // child nodes. Every level of the tree therefore scans the full list again.
            Control parent = node.Tag as Control;
            if (parent != null)
            {
                foreach (object item in list)
                {
                    // Only direct children pass this test; deeper controls are found when the
                    // recursion reaches their own parent's node.
                    if (!parent.Controls.Contains(item as Control))
                        continue;

                    TreeNode itemNode = new TreeNode();
                    itemNode.Text = string.Format("{0} : {1}",
                        ((IComponent)item).Site.Name, item.GetType().ToString());
                    itemNode.Tag = item;
                    node.Nodes.Add(itemNode);

                    // The strip's top-level items come from toolStripItems. FillToolStripNode then
                    // walks these new nodes, which are the only children so far, to add nested
                    // drop-down items at any depth.
                    if (item is ToolStrip)
                    {
                        ToolStrip toolStrip = item as ToolStrip;
                        foreach (object stripItem in toolStripItems)
                        {
                            if (toolStrip.Items.Contains(stripItem as ToolStripItem))
                            {
                                TreeNode stripNode = new TreeNode();
                                stripNode.Text = string.Format("{0} : {1}",
                                    ((IComponent)stripItem).Site.Name, stripItem.GetType().ToString());
                                stripNode.Tag = stripItem;
                                itemNode.Nodes.Add(stripNode);
                            }
                        }
                        foreach (TreeNode stripNode in itemNode.Nodes)
                            FillToolStripNode(stripNode);
                    }

                    // A column belongs to this grid when it is in the grid's Columns collection.
                    // Column nodes are not Controls, so the recursion below skips them.
                    if (item is DataGridView)
                    {
                        DataGridView gridView = item as DataGridView;
                        foreach (object column in gridViewItems)
                        {
                            if (gridView.Columns.Contains(column as DataGridViewColumn))
                            {
                                TreeNode columnNode = new TreeNode();
                                columnNode.Text = string.Format("{0} : {1}",
                                    ((IComponent)column).Site.Name, column.GetType().ToString());
                                columnNode.Tag = column;
                                itemNode.Nodes.Add(columnNode);
                            }
                        }
                    }

                    if (item is ListView)
                    {
                        ListView listView = item as ListView;
                        foreach (object column in listViewItems)
                        {
                            if (listView.Columns.Contains(column as ColumnHeader))
                            {
                                TreeNode columnNode = new TreeNode();
                                columnNode.Text = string.Format("{0} : {1}",
                                    ((IComponent)column).Site.Name, column.GetType().ToString());
                                columnNode.Tag = column;
                                itemNode.Nodes.Add(columnNode);
                            }
                        }
                    }

                    // The container's panels are taken from its properties rather than from the
                    // list. Because they are Controls, the recursion below then finds the controls
                    // placed on each panel.
                    if (item is ToolStripContainer)
                    {
                        ToolStripContainer container = item as ToolStripContainer;
                        Control[] panels = new Control[]
                        {
                            container.ContentPanel,
                            container.LeftToolStripPanel,
                            container.RightToolStripPanel,
                            container.TopToolStripPanel,
                            container.BottomToolStripPanel
                        };
                        foreach (Control containerPanel in panels)
                        {
                            if (containerPanel == null)
                                continue;
                            TreeNode panelNode = new TreeNode();
                            panelNode.Text = string.Format("{0} : {1}",
                                ((IComponent)containerPanel).Site.Name, containerPanel.GetType().ToString());
                            panelNode.Tag = containerPanel;
                            itemNode.Nodes.Add(panelNode);
                        }
                    }

                    // The two split panels are added the same way, so the controls inside each
                    // panel appear under that panel's node.
                    if (item is SplitContainer)
                    {
                        SplitContainer splitContainer = item as SplitContainer;
                        Control[] panels = new Control[]
                        {
                            splitContainer.Panel1,
                            splitContainer.Panel2
                        };
                        foreach (Control splitPanel in panels)
                        {
                            if (splitPanel == null)
                                continue;
                            TreeNode panelNode = new TreeNode();
                            panelNode.Text = string.Format("{0} : {1}",
                                ((IComponent)splitPanel).Site.Name, splitPanel.GetType().ToString());
                            panelNode.Tag = splitPanel;
                            itemNode.Nodes.Add(panelNode);
                        }
                    }
                }
            }

            // Recurses into every child whose Tag is a Control, including the panel nodes and the
            // ToolStrip node. Strip item and column nodes are not Controls and are skipped.
            foreach (TreeNode child in node.Nodes)
            {
                if (child.Tag is Control)
                    FillTree(child, list);
            }
        }

        /// <summary>
        /// Заполняет элемент дерева пунктами выпадающего меню
        /// </summary>
        /// <param name="node">элемент дерева</param>
        private void FillToolStripNode(TreeNode node)
        {
            // A drop-down item receives every collected strip item that is in its DropDownItems.
            // Every child is then walked, so a menu three levels deep is filled one level per
            // call.
            ToolStripDropDownItem dropDownItem = node.Tag as ToolStripDropDownItem;
            if (dropDownItem != null)
            {
                foreach (object item in toolStripItems)
                {
                    if (dropDownItem.DropDownItems.Contains(item as ToolStripItem))
                    {
                        TreeNode itemNode = new TreeNode();
                        itemNode.Text = string.Format("{0} : {1}",
                            ((IComponent)item).Site.Name, item.GetType().ToString());
                        itemNode.Tag = item;
                        node.Nodes.Add(itemNode);
                    }
                }
            }

            foreach (TreeNode child in node.Nodes)
                FillToolStripNode(child);
        }

        /// <summary>
        /// Устанавливает хост
        /// </summary>
        /// <param name="host">хост</param>
        private void SetDesignerHost(IDesignerHost host)
        {
            // The grid gets a site created from the host through IDEContainer before the events
            // tab type is added, so the tab can reach the host's services through the grid's site.
            this.host = host;
            if (host != null)
            {
                propertyGrid.Site = new IDEContainer(host).CreateSite(propertyGrid);
                propertyGrid.PropertyTabs.AddTabType(typeof(EventsTab));
            }
            else
            {
                propertyGrid.Site = null;
            }
        }

        /// <summary>
        /// Удаляет хост
        /// </summary>
        private void RemoveHost()
        {
            // Only the site and the host reference are cleared; the grid keeps the objects it was
            // showing.
            host = null;
            propertyGrid.Site = null;
        }

        /// <summary>
        /// Устанавливает поверхность дизайнера
        /// </summary>
        /// <param name="hostSurface">поверхность дизайнера</param>
        private void SetDesignerHostSurface(ForeNetDesignSurface hostSurface)
        {
            // The stored surface is the one propertyGrid_PropertyValueChanged queries for
            // ForeNetHostControlInfo.
            this.hostSurface = hostSurface;
        }

        /// <summary>
        /// Удаляет поверхность дизайнера
        /// </summary>
        private void RemoveHostSurface()
        {
            hostSurface = null;
        }
    }
}
