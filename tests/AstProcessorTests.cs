/*
 * Compiles the sample's user and designer sources together, runs the program tree through
 * DefaultAstProcessor for class Form1 and the designer file, and checks the result: one namespace
 * with its two imports, and one form class that keeps only the designer file's field and method.
 */
using System.Linq;
using Dorlalix.Fore;
using Dorlalix.Fore.Ast;
using Dorlalix.P5.Forms.Core.CodeDom;
using Xunit;

namespace Dorlalix.P5.Forms.Core.Tests
{
    public class AstProcessorTests
    {
        [Fact]
        public void SampleCompilesToOneFormClassOfTheDesignerFile()
        {
            CompilationInfo info = Samples.Compile(Samples.Read(Samples.UserName), Samples.Read(Samples.DesignerName));
            Assert.Equal(ResultType.Success, info.CompilationResult.ResultType);

            CompileUnit unit = new DefaultAstProcessor("Form1", Samples.DesignerName).Process(info.CompilationResult.ProgramAst);

            NamespacesDecl ns = Assert.Single(unit.NamespacesList);
            Assert.Equal("Sample", ns.Name.ToString());
            Assert.Equal(new[] { "System", "System.Windows.Forms" }, ns.ImportNames.Select(i => i.Name.ToString()));
            ClassDecl form = Assert.Single(ns.ClassList);
            Assert.Equal("Form1", form.Name.ToString());
            Assert.Equal("Button1", Assert.Single(form.FieldList).Name.Text);
            Assert.Equal("InitializeComponent", Assert.Single(form.MethodList).Name.Text);
            // Assert.Same passes only if the processed base list reuses the one descriptor that
            // TypeDescriptorManager caches for the Form type, not a descriptor built anew.
            Assert.Same(TypeDescriptorManager.GetTypeDescriptor(typeof(System.Windows.Forms.Form)), Assert.Single(form.BaseList));
        }
    }
}
