/*
 * Supplies shared test inputs: it reads the example's form sources from disk, and builds either a
 * host control info or a finished compilation from the same two sources, references and default
 * namespace, so tests can compare the two paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Dorlalix.Fore;
using Dorlalix.Fore.Util;
using Dorlalix.P5.Forms.Core.Host;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorlalix.P5.Forms.Core.Tests
{
    /// <summary>The example's sample form, and a compile as ForeNetLoader.Parse makes it.</summary>
    static class Samples
    {
        public const string DesignerName = "Form1.Designer.fn";
        public const string UserName = "Form1.fn";

        /// <summary>
        /// The path is resolved from this source file's compile-time location through
        /// CallerFilePath, so the example folder is found whatever the working directory; passing
        /// here explicitly overrides that.
        /// </summary>
        public static string Read(string name, [CallerFilePath] string here = "")
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "..", "example", name));
        }

        public static List<Assembly> References()
        {
            // Each type stands for its assembly: core, System, System.Drawing and Windows Forms.
            return new List<Assembly> { typeof(object).Assembly, typeof(System.Uri).Assembly,
                typeof(System.Drawing.Point).Assembly, typeof(System.Windows.Forms.Form).Assembly };
        }

        /// <summary>The info as the example fills it.</summary>
        public static ForeNetHostControlInfo Info(string userCode, string designerCode)
        {
            ForeNetHostControlInfo info = new ForeNetHostControlInfo();
            info.References.AddRange(References());
            info.DefaultNamespace = "Namespace1";
            info.UserCodeSource = new StringCodeSource(UserName, userCode);
            info.DesignCodeSource = new StringCodeSource(DesignerName, designerCode);
            return info;
        }

        public static CompilationInfo Compile(string userCode, string designerCode)
        {
            CompilationInfo info = new CompilationInfo(2);
            info.CompilationConfig.References.AddRange(References());
            info.CompilationConfig.ReferenceLoader = new AssemblyDirectLoader();
            info.CompilationConfig.StopPhase = "semantic";
            info.CompilationConfig.DefaultNamespace = "Namespace1";
            // The names match those in Info, so both paths report the same file names.
            info.CompilationConfig.CodeSources.Add(new StringCodeSource(UserName, userCode));
            info.CompilationConfig.CodeSources.Add(new StringCodeSource(DesignerName, designerCode));
            // Compile runs in place and its results stay in info, which callers then inspect.
            new ForeCompiler(info).Compile();
            return info;
        }
    }
}
