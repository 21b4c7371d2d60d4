/*
 * Reads the two files named on the command line into a ForeNetHostControlInfo and gives it, with a
 * property grid, to a ForeNetHostControl. It then runs one window holding the host, the grid, a
 * status box and a Save menu. The Changed handlers on the two code writers are the only code here
 * that writes to disk. The Save item only calls SaveHost and logs the designer path. Compile and
 * designer-load errors end up in the status box through ShowErrors, whether they are thrown while
 * the host is built or raised later through ErrorOccurred.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Dorlalix.Fore;
using Dorlalix.Fore.Message;
using Dorlalix.P5.Forms.Core.Host;
using Dorlalix.P5.Forms.Core.Loader;
using Dorlalix.P5.Forms.Core.PropertyGridWindow;

namespace Dorlalix.P5.Forms.Example
{
    /// <summary>
    /// Does the IDE's part: opens a designer file and a user code file (a missing or empty designer
    /// file starts a new form), shows the designer beside the property grid and writes each file
    /// when the designer changes it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Exactly two arguments are accepted; any other count prints the usage line and
            // returns before a window is created.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Dorlalix.P5.Forms.Example.exe <designer file> <user code file>");
                return;
            }
            string designerPath = args[0], userPath = args[1];
            // Visual styles must be enabled before the first control is created, so this comes
            // before any Form or control is built.
            Application.EnableVisualStyles();

            ForeNetHostControlInfo info = new ForeNetHostControlInfo();
            // The designer code can only resolve types from the assemblies that define object,
            // Uri, Point and Form.
            info.References.Add(typeof(object).Assembly);
            info.References.Add(typeof(Uri).Assembly);
            info.References.Add(typeof(System.Drawing.Point).Assembly);
            info.References.Add(typeof(Form).Assembly);
            info.DefaultNamespace = "Namespace1";
            // A missing file becomes empty text, so a new designer file starts a new form. The
            // source still carries the path for later writes and messages.
            info.DesignCodeSource = new StringCodeSource(designerPath, File.Exists(designerPath) ? File.ReadAllText(designerPath) : "");
            info.UserCodeSource = new StringCodeSource(userPath, File.Exists(userPath) ? File.ReadAllText(userPath) : "");
            // Each Changed event overwrites the whole file with e.Content; nothing is appended or
            // merged.
            info.DesignCodeWriter.Changed += (s, e) => File.WriteAllText(designerPath, e.Content);
            info.UserCodeWriter.Changed += (s, e) => File.WriteAllText(userPath, e.Content);

            Form window = new Form { Text = "Fore form designer - " + designerPath, Width = 1000, Height = 700 };
            TextBox status = new TextBox { Dock = DockStyle.Bottom, Multiline = true, ReadOnly = true, Height = 80, ScrollBars = ScrollBars.Vertical };
            info.FormNameChanged += (s, e) => status.AppendText("Form renamed: " + e.OldName + " -> " + e.NewName + Environment.NewLine);
            info.ErrorOccurred += (s, e) => ShowErrors(status, e.Error.CompilationResult, e.Error.DesignerLoadErrorMsg);

            PropertyGridWindow grid = new PropertyGridWindow { Dock = DockStyle.Right, Width = 320 };
            // hostControl stays null if construction throws, so the window still opens with the
            // grid and the error text, and Save does nothing.
            ForeNetHostControl hostControl = null;
            try
            {
                hostControl = new ForeNetHostControl(info, grid) { Dock = DockStyle.Fill };
            }
            catch (CompileErrorException ex)
            {
                ShowErrors(status, ex.CompilationResult, null);
            }
            catch (DesignerLoadException ex)
            {
                ShowErrors(status, null, ex.Message);
            }

            MenuStrip menu = new MenuStrip();
            menu.Items.Add("Save", null, delegate
            {
                if (hostControl == null)
                    return;
                hostControl.SaveHost();
                status.AppendText("Saved " + designerPath + Environment.NewLine);
            });
            // Docking order depends on the add order: the Fill host is added first, so it gets the
            // space left by the right grid, the bottom status box and the menu.
            if (hostControl != null)
                window.Controls.Add(hostControl);
            window.Controls.Add(grid);
            window.Controls.Add(status);
            window.Controls.Add(menu);
            window.MainMenuStrip = menu;
            Application.Run(window);
        }

        /// <summary>
        /// Either argument may be null. Compiler messages come first, one per line as their
        /// ToString text, then the designer message if it is not empty.
        /// </summary>
        static void ShowErrors(TextBox status, CompilationResult result, string designerMessage)
        {
            if (result != null)
                foreach (AbstractMessage m in result.MessageBunch.Messages)
                    status.AppendText(m + Environment.NewLine);
            if (!string.IsNullOrEmpty(designerMessage))
                status.AppendText(designerMessage + Environment.NewLine);
        }
    }
}
