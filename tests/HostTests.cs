/*
 * Drives ForeNetHostControl end to end over the sample sources. Opening builds a design surface,
 * and the tests read its IDesignerHost back. They check the loaded form, its button and handler
 * binding, saving through the design code writer, the exceptions for sources that do not compile
 * or declare no form, and the designer option values. Each test builds its own info and control;
 * the control writes designer code only when SaveHost is called.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Dorlalix.Fore;
using Dorlalix.P5.Forms.Core.Host;
using Dorlalix.P5.Forms.Core.Loader;
using Dorlalix.P5.Forms.Core.Services;
using Xunit;
using GridWindow = Dorlalix.P5.Forms.Core.PropertyGridWindow.PropertyGridWindow;

namespace Dorlalix.P5.Forms.Core.Tests
{
    public class HostTests
    {
        static readonly string User = Samples.Read(Samples.UserName);
        static readonly string Designer = Samples.Read(Samples.DesignerName);

        /// <summary>
        /// The control is constructed first, because the tests expect that to load the designer
        /// onto info's design surface; the host is then read from that surface, and the control is
        /// handed out so callers can save.
        /// </summary>
        static IDesignerHost Open(ForeNetHostControlInfo info, out ForeNetHostControl control)
        {
            control = new ForeNetHostControl(info, new GridWindow());
            return (IDesignerHost)info.DesignSurface.GetService(typeof(IDesignerHost));
        }

        [Fact]
        public void OpenShowsTheSampleFormWithItsButtonAndHandler()
        {
            ForeNetHostControlInfo info = Samples.Info(User, Designer);
            ForeNetHostControl control;
            IDesignerHost host = Open(info, out control);

            Assert.Equal("Sample", ((Form)host.RootComponent).Text);
            Assert.Equal("Form1", info.FormClassName);
            Button button = (Button)host.Container.Components["Button1"];
            Assert.Equal(new Point(12, 12), button.Location);
            Assert.Equal("Say \"hi\"", button.Text);
            IEventBindingService events = (IEventBindingService)host.GetService(typeof(IEventBindingService));
            EventDescriptor click = TypeDescriptor.GetEvents(button)["Click"];
            // The event binding service gives the handler's method name as the value of the
            // event's property, so this shows that the += wiring in the designer code was read
            // back.
            Assert.Equal("Button1_Click", events.GetEventProperty(click).GetValue(button));
        }

        [Fact]
        public void NewFormFromEmptyDesignerCode()
        {
            ForeNetHostControl control;
            // Empty user and designer text still yields a form whose Text is the default class
            // name Form1, and saving writes that Text assignment.
            ForeNetHostControlInfo info = Samples.Info("", "");
            IDesignerHost host = Open(info, out control);

            Assert.Equal("Form1", ((Form)host.RootComponent).Text);
            control.SaveHost();
            Assert.Contains("Self.Text := \"Form1\";", info.DesignCodeSource.Content);
        }

        [Fact]
        public void SaveWritesTheChangedPropertyAsForeThatCompiles()
        {
            ForeNetHostControlInfo info = Samples.Info(User, Designer);
            ForeNetHostControl control;
            IDesignerHost host = Open(info, out control);
            Button button = (Button)host.Container.Components["Button1"];
            TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Changed");
            string written = null;
            // The handler is subscribed before saving so that the content passed through the
            // writer's Changed event is captured.
            info.DesignCodeWriter.Changed += (s, e) => written = e.Content;

            control.SaveHost();

            Assert.Contains("Self.Button1.Text := \"Changed\";", written);
            // The save writes this whole set of Imports lines, more than the two namespaces the
            // sample declares.
            foreach (string import in new[] { "System", "System.Collections.Generic", "System.ComponentModel",
                "System.Data", "System.Drawing", "System.Text", "System.Windows.Forms" })
                Assert.Contains("Imports " + import + ";", written);
            // The written text must also become the designer source's content, and it must compile
            // together with the unchanged user file.
            Assert.Equal(written, info.DesignCodeSource.Content);
            Assert.Equal(ResultType.Success, Samples.Compile(User, written).CompilationResult.ResultType);
        }

        [Fact]
        public void LoadErrorsAreReported()
        {
            ForeNetHostControl control;
            // Misspelling the field's type breaks the designer file, so opening throws, and every
            // message must point at that file.
            string badDesigner = Designer.Replace("Button1: System.Windows.Forms.Button;", "Button1: System.Windows.Forms.Buton;");
            CompileErrorException compileError = Assert.Throws<CompileErrorException>(
                () => Open(Samples.Info(User, badDesigner), out control));
            Assert.NotEmpty(compileError.CompilationResult.MessageBunch.Messages);
            Assert.All(compileError.CompilationResult.MessageBunch.Messages,
                m => Assert.Equal(Samples.DesignerName, m.RelatedLocation.FileName));

            // An error only in the user file does not stop loading; the form still opens with its
            // Text from the designer code.
            string badUser = User.Replace("e : System.EventArgs", "e : System.EvntArgs");
            Assert.Equal("Sample", ((Form)Open(Samples.Info(badUser, Designer), out control).RootComponent).Text);

            // Removing the Form base from both files leaves no form class, which must fail as a
            // DesignerLoadException with a non-blank message.
            string noForm = ": System.Windows.Forms.Form";
            DesignerLoadException loadError = Assert.Throws<DesignerLoadException>(
                () => Open(Samples.Info(User.Replace(noForm, ""), Designer.Replace(noForm, "")), out control));
            Assert.False(string.IsNullOrWhiteSpace(loadError.Message));
        }

        /// <summary>Fills the option collection as .NET's base does; Mono's base throws.</summary>
        class OptionService : ForeNetDesignerOptionService
        {
            public readonly Options Values = new Options();

            /// <summary>
            /// Only the root collection, the one with no parent, gets the DesignerOptions child
            /// backed by Values; calls for nested collections add nothing.
            /// </summary>
            protected override void PopulateOptionCollection(DesignerOptionCollection options)
            {
                if (options.Parent == null)
                    CreateOptionCollection(options, "DesignerOptions", Values);
            }
        }

        /// <summary>Options whose properties keep their values; Mono's base ones throw.</summary>
        class Options : DesignerOptions
        {
            /// <summary>
            /// Plain backing fields, so each overridden property returns what was last set.
            /// </summary>
            Size gridSize;
            bool showGrid, snapToGrid, useSnapLines, useSmartTags, autoShow, inSitu, optimized;
            public override Size GridSize { get { return gridSize; } set { gridSize = value; } }
            public override bool ShowGrid { get { return showGrid; } set { showGrid = value; } }
            public override bool SnapToGrid { get { return snapToGrid; } set { snapToGrid = value; } }
            public override bool UseSnapLines { get { return useSnapLines; } set { useSnapLines = value; } }
            public override bool UseSmartTags { get { return useSmartTags; } set { useSmartTags = value; } }
            public override bool ObjectBoundSmartTagAutoShow { get { return autoShow; } set { autoShow = value; } }
            public override bool EnableInSituEditing { get { return inSitu; } set { inSitu = value; } }
            public override bool UseOptimizedCodeGeneration { get { return optimized; } set { optimized = value; } }
        }

        [Fact]
        public void DesignerOptionsHideTheGridForSnapLines()
        {
            // No designer is opened here; the assertions rely on constructing the service alone to
            // set these values on the Options it filled.
            Options options = new OptionService().Values;

            Assert.True(options.UseSnapLines);
            Assert.False(options.ShowGrid);
            Assert.False(options.SnapToGrid);
            Assert.Equal(new Size(8, 8), options.GridSize);
        }
    }
}
