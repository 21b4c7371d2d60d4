/*
 * Exercises the property grid window that ForeNetHostControl fills. It covers the component tree
 * in its ComboBoxTree, selection kept in step with the host, renaming the form through the (Name)
 * row, and listing, writing and finding event handlers through the event binding service. Open
 * stores the control and host in fields beside the window, so the helpers below act on the last
 * opened sources. Grid edits and double-clicks are simulated by setting property descriptors and
 * calling the grid's or view's protected handlers by reflection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Dorlalix.P5.Forms.Core.Host;
using Dorlalix.P5.Forms.Core.PropertyGridWindow;
using Xunit;
using GridWindow = Dorlalix.P5.Forms.Core.PropertyGridWindow.PropertyGridWindow;

namespace Dorlalix.P5.Forms.Core.Tests
{
    /// <summary>A control from an assembly that the IDE did not reference.</summary>
    public class UnreferencedControl : Control
    {
    }

    public class PropertyGridTests
    {
        static readonly string User = Samples.Read(Samples.UserName);
        static readonly string Designer = Samples.Read(Samples.DesignerName);

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own window.
        /// </summary>
        readonly GridWindow window = new GridWindow();
        ForeNetHostControl control;
        IDesignerHost host;

        ForeNetHostControlInfo Open(string user, string designer)
        {
            ForeNetHostControlInfo info = Samples.Info(user, designer);
            control = new ForeNetHostControl(info, window);
            host = (IDesignerHost)info.DesignSurface.GetService(typeof(IDesignerHost));
            return info;
        }

        /// <summary>
        /// Depth first, each node before its children; a form node holding Panel1, which holds
        /// Button1, yields form, Panel1, Button1.
        /// </summary>
        static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        [Fact]
        public void TreeNestsTheFormsComponentsAndSelectsTheChosenOne()
        {
            // The added components cover each kind of nesting the tree must show: a button inside
            // a Panel, a menu item inside another item's DropDownItems inside a MenuStrip, a
            // column inside a ListView, and a SplitContainer whose two panels are not declared
            // fields.
            Open(User, Designer
                .Replace("        Private Button1", @"        Private Panel1: System.Windows.Forms.Panel;
        Private MenuStrip1: System.Windows.Forms.MenuStrip;
        Private FileItem: System.Windows.Forms.ToolStripMenuItem;
        Private OpenItem: System.Windows.Forms.ToolStripMenuItem;
        Private ListView1: System.Windows.Forms.ListView;
        Private ColumnHeader1: System.Windows.Forms.ColumnHeader;
        Private SplitContainer1: System.Windows.Forms.SplitContainer;
        Private Button1")
                .Replace("            Self.Controls.Add(Self.Button1);", @"            Self.Panel1 := New System.Windows.Forms.Panel();
            Self.MenuStrip1 := New System.Windows.Forms.MenuStrip();
            Self.FileItem := New System.Windows.Forms.ToolStripMenuItem();
            Self.OpenItem := New System.Windows.Forms.ToolStripMenuItem();
            Self.ListView1 := New System.Windows.Forms.ListView();
            Self.ColumnHeader1 := New System.Windows.Forms.ColumnHeader();
            Self.SplitContainer1 := New System.Windows.Forms.SplitContainer();
            Self.Panel1.Controls.Add(Self.Button1);
            Self.FileItem.DropDownItems.Add(Self.OpenItem);
            Self.MenuStrip1.Items.Add(Self.FileItem);
            Self.ListView1.Columns.Add(Self.ColumnHeader1);
            Self.Controls.Add(Self.Panel1);
            Self.Controls.Add(Self.MenuStrip1);
            Self.Controls.Add(Self.ListView1);
            Self.Controls.Add(Self.SplitContainer1);"));
            ComboBoxTree combo = window.Controls[0].Controls.OfType<ComboBoxTree>().Single();
            IContainer components = host.Container;

            // The form must be the only top-level node, tagged with the root component; every
            // other component hangs below its container.
            TreeNode form = Assert.Single(combo.Nodes.Cast<TreeNode>());
            Assert.Same(host.RootComponent, form.Tag);
            // Finds the one child node tagged with the named component; Single fails the test if
            // that node is missing, duplicated, or placed under another parent.
            TreeNode Child(TreeNode parent, string name) =>
                parent.Nodes.Cast<TreeNode>().Single(n => n.Tag == components.Components[name]);
            TreeNode button = Child(Child(form, "Panel1"), "Button1");
            Child(Child(Child(form, "MenuStrip1"), "FileItem"), "OpenItem");
            Child(Child(form, "ListView1"), "ColumnHeader1");
            SplitContainer split = (SplitContainer)components.Components["SplitContainer1"];
            // The SplitContainer's node holds its two panels in order, Panel1 then Panel2, even
            // though the designer code never names them.
            Assert.Equal(new object[] { split.Panel1, split.Panel2 },
                Child(form, "SplitContainer1").Nodes.Cast<TreeNode>().Select(n => n.Tag));

            // Choosing a node in the combo must send its component to both the host's selection
            // service and the grid.
            combo.SelectedNode = button;

            ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
            Assert.Same(button.Tag, selection.PrimarySelection);
            Assert.Same(button.Tag, window.PropertyGrid.SelectedObject);
        }

        /// <summary>
        /// Climbs from the selected item to the root, then searches only the categories and their
        /// direct rows for the label; deeper rows are not reached, and the label must match exactly
        /// one item.
        /// </summary>
        GridItem Row(string label)
        {
            GridItem root = window.PropertyGrid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            return root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>().Concat(new[] { c }))
                .Single(i => i.Label == label);
        }

        /// <summary>Sets the value as the grid's editor does, and raises the grid's change event.</summary>
        void EditName(string name)
        {
            // The old value is read before setting it so that the change event can report it, as
            // the grid does after a real edit.
            GridItem item = Row("(Name)");
            object old = item.Value;
            item.PropertyDescriptor.SetValue(window.PropertyGrid.SelectedObject, name);
            // OnPropertyValueChanged is protected on PropertyGrid, so reflection is used to raise
            // the grid's change event and reach whatever listens to it.
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window.PropertyGrid, new object[] { new PropertyValueChangedEventArgs(item, old) });
        }

        [Fact]
        public void RenameRejectsAnInvalidNameAndRenamesTheFormClass()
        {
            ForeNetHostControlInfo info = Open(User, Designer);
            List<string> renames = new List<string>();
            info.FormNameChanged += (s, e) => renames.Add(e.OldName + ">" + e.NewName);

            // An invalid identifier is rejected: the site name and the form class keep Form1, and
            // FormNameChanged does not fire.
            EditName("1 bad");
            Assert.Equal("Form1", host.RootComponent.Site.Name);
            Assert.Equal("Form1", info.FormClassName);
            Assert.Empty(renames);

            // After a save, a valid rename updates the class name and raises one event carrying
            // the old and new names, and the next save writes the class under MyForm.
            control.SaveHost();
            EditName("MyForm");
            Assert.Equal("MyForm", info.FormClassName);
            Assert.Equal(new[] { "Form1>MyForm" }, renames);
            control.SaveHost();
            Assert.Contains("Class MyForm:", info.DesignCodeSource.Content);
        }

        [Fact]
        public void HandlersAreListedWrittenAndFound()
        {
            // A method with an Int32 parameter is added to the user class so the test can show
            // that the compatible-method list leaves out methods of another signature.
            ForeNetHostControlInfo info = Open(User.Replace("    End Class;",
                "        Private Sub Other( x : System.Int32 );\n        Begin\n        End Sub;\n    End Class;"), Designer);
            IEventBindingService events = (IEventBindingService)host.GetService(typeof(IEventBindingService));
            Button button = (Button)host.Container.Components["Button1"];
            EventDescriptor click = TypeDescriptor.GetEvents(button)["Click"];
            EventDescriptor enter = TypeDescriptor.GetEvents(button)["Enter"];

            // Only Button1_Click fits the Click handler signature; Other is not listed.
            Assert.Equal(new[] { "Button1_Click" }, events.GetCompatibleMethods(click).Cast<string>());

            string userCode = info.UserCodeSource.Content;
            // ShowCode on an event already wired to an existing method succeeds and leaves the
            // user code unchanged.
            Assert.True(events.ShowCode(button, click));
            Assert.Equal(userCode, info.UserCodeSource.Content);

            PropertyGrid grid = window.PropertyGrid;
            grid.SelectedObject = button;
            // Clicks toolbar items in order until the Events tab is selected; once it is, the
            // remaining items are passed over.
            foreach (ToolStripItem tab in grid.Controls.OfType<ToolStrip>().Single().Items)
                if (!(grid.SelectedTab is EventsTab))
                    tab.PerformClick();
            // Double-clicking the Enter row, which has no handler yet, is expected to create a
            // Button1_Enter stub in the user code.
            grid.SelectedGridItem = Row("Enter");
            Control view = grid.Controls[0].Controls[0];
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
            string written = info.UserCodeSource.Content;
            int stub = written.IndexOf("Private Sub Button1_Enter( sender : System.Object; e : System.EventArgs );");
            // The new stub must land after the existing Button1_Click handler and before End
            // Class.
            Assert.InRange(stub, written.IndexOf("Button1_Click"), written.IndexOf("End Class"));
            int cursor = info.UserCodeWriter.CursorPosition;
            // The cursor must sit after the stub's Begin, in a body that holds only whitespace.
            Assert.True(written.LastIndexOf("Begin", cursor) > stub);
            Assert.Equal("", written.Substring(cursor, written.IndexOf("End Sub", cursor) - cursor).Trim());
            // A second double-click, raised as Mono's view raises it, keeps the row's handler.
            foreach (string step in new[] { "OnMouseDown", "OnDoubleClick", "OnMouseDoubleClick" })
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 10000, 0) });
            // The replayed double-click, with a mouse-down first and at another position, must not
            // write a second stub.
            Assert.Equal(written, info.UserCodeSource.Content);
            control.SaveHost();
            // Saving writes the new handler's wiring into the designer code with an EventHandler
            // delegate.
            Assert.Contains("Self.Button1.Enter += New System.EventHandler(Self.Button1_Enter);", info.DesignCodeSource.Content);

            ErrorMessage error = null;
            info.ErrorOccurred += (s, e) => error = e.Error;
            // The designer code is expected to fail to compile once this control is added, so no
            // method is listed as compatible; the error is stored on info, raised through
            // ErrorOccurred, and located in the designer file.
            host.Container.Add(new UnreferencedControl(), "Unreferenced1");
            Assert.Empty(events.GetCompatibleMethods(click));
            Assert.Same(info.Error, error);
            Assert.Contains(error.CompilationResult.MessageBunch.Messages, m => m.RelatedLocation.FileName == Samples.DesignerName);
        }

        [Fact]
        public void ShowCodeRenamesAndFindsTheWiredHandlerByItsDeclaration()
        {
            // The user file's headers are written as "(sender", unlike a stub's layout. The test
            // also adds a ResizeEnd handler wired in the designer code, and an unwired Picked
            // method whose parameters have other names.
            ForeNetHostControlInfo info = Open(User.Replace("( sender", "(sender").Replace("    End Class;",
                "        Private Sub Form1_ResizeEnd( sender : System.Object; e : System.EventArgs );\n        Begin\n        End Sub;\n" +
                "        Private Sub Picked( s : System.Object; args : System.EventArgs );\n        Begin\n        End Sub;\n    End Class;"),
                Designer.Replace("Self.Text :=", "Self.ResizeEnd += New System.EventHandler(Self.Form1_ResizeEnd);\n            Self.Text :="));
            IEventBindingService events = (IEventBindingService)host.GetService(typeof(IEventBindingService));
            Button button = (Button)host.Container.Components["Button1"];
            Form form = (Form)host.RootComponent;
            EventDescriptorCollection buttonEvents = TypeDescriptor.GetEvents(button), formEvents = TypeDescriptor.GetEvents(form);

            // A wired handler whose header is laid out otherwise than a stub's is renamed.
            events.GetEventProperty(buttonEvents["Click"]).SetValue(button, "OnOk");
            // Setting Click to OnOk renames the existing Button1_Click declaration, keeping its
            // header spacing, instead of writing a new stub; the cursor lands in that body, before
            // its MessageBox call.
            Assert.True(events.ShowCode(button, buttonEvents["Click"]));
            string code = info.UserCodeSource.Content;
            Assert.Contains("Private Sub OnOk(sender : System.Object; e : System.EventArgs );", code);
            Assert.InRange(info.UserCodeWriter.CursorPosition, code.IndexOf("Begin", code.IndexOf("OnOk")), code.IndexOf("MessageBox"));

            // A listed handler is found whatever its parameters are called.
            Assert.Contains("Picked", events.GetCompatibleMethods(buttonEvents["Enter"]).Cast<string>());
            code = info.UserCodeSource.Content;
            // Binding Enter to the existing Picked method finds it and writes nothing, even though
            // its parameter names differ from a stub's.
            events.GetEventProperty(buttonEvents["Enter"]).SetValue(button, "Picked");
            Assert.True(events.ShowCode(button, buttonEvents["Enter"]));
            Assert.Equal(code, info.UserCodeSource.Content);

            // The wiring of ResizeEnd is not taken for Resize's.
            events.GetEventProperty(formEvents["Resize"]).SetValue(form, "Form1_Resize");
            // Resize gets its own Form1_Resize stub; the ResizeEnd declaration, whose name starts
            // the same way, is not taken for it and stays in place.
            Assert.True(events.ShowCode(form, formEvents["Resize"]));
            Assert.Contains("Sub Form1_ResizeEnd(", info.UserCodeSource.Content);
            Assert.Contains("Sub Form1_Resize(", info.UserCodeSource.Content);

            // A handler name holding "Begin" leaves the cursor in the body, new or found.
            events.GetEventProperty(formEvents["ResizeBegin"]).SetValue(form, "Form1_ResizeBegin");
            // The first call writes Form1_ResizeBegin; the cursor must land in its empty body, not
            // after the "Begin" inside the method's name.
            Assert.True(events.ShowCode(form, formEvents["ResizeBegin"]));
            code = info.UserCodeSource.Content;
            int cursor = info.UserCodeWriter.CursorPosition;
            Assert.Equal("", code.Substring(cursor, code.IndexOf("End Sub", cursor) - cursor).Trim());
            // The second call finds the method that now exists and puts the cursor at the same
            // place.
            Assert.True(events.ShowCode(form, formEvents["ResizeBegin"]));
            Assert.Equal(cursor, info.UserCodeWriter.CursorPosition);
        }

        [Fact]
        public void GridSiteAnswersTheHostsServices()
        {
            Open(User, Designer);

            // The grid's site must resolve services through the host and return the very same
            // event binding service instance.
            Assert.Same(host.GetService(typeof(IEventBindingService)),
                window.PropertyGrid.Site.GetService(typeof(IEventBindingService)));
        }
    }
}
