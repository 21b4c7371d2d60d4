/*
 * Round-trips the sample designer code. It compiles the code with the user file, processes the
 * tree for Form1, turns it into a CodeDom unit with CodeDomVisitor, and writes Fore text again
 * with ForeNetCodeGenerator; that text must match the input exactly. It then checks the shapes of
 * InitializeComponent's CodeDom statements: field references, event wiring, a bitwise-or of enum
 * members, and a float constructor argument.
 */
using System.CodeDom;
using System.IO;
using System.Linq;
using Dorlalix.Fore;
using Dorlalix.P5.Forms.Core.CodeDom;
using Xunit;

namespace Dorlalix.P5.Forms.Core.Tests
{
    public class CodeDomTests
    {
        [Fact]
        public void SampleDesignerCodeGoesToCodeDomAndBack()
        {
            // Comments are not kept in the tree, so the sample's one comment is left out.
            string designer = Samples.Read(Samples.DesignerName).Replace("            // Button1\n", "")
                .Replace("            Self.Text", "            Self.Button1.Font := New System.Drawing.Font(\"Tahoma\", 6F);\n            Self.Text");
            // The edited text, with a Font assignment holding a 6F literal inserted before
            // Self.Text, is what gets compiled, so the round trip also covers object creation with
            // a float.
            CompilationInfo info = Samples.Compile(Samples.Read(Samples.UserName), designer);
            Fore.Ast.CompileUnit ast = new DefaultAstProcessor("Form1", Samples.DesignerName).Process(info.CompilationResult.ProgramAst);

            CodeCompileUnit unit = new CodeDomVisitor().VisitCompileUnit(ast);
            StringWriter text = new StringWriter();
            new ForeNetCodeGenerator("Namespace1").GenerateCodeFromCompileUnit(unit, text, null);

            // Exact string equality means the generator must reproduce the sample's layout and
            // indentation character for character, not only its meaning.
            Assert.Equal(designer, text.ToString());
            CodeStatementCollection statements = ((CodeMemberMethod)unit.Namespaces[0].Types[0].Members
                .Cast<CodeTypeMember>().Single(m => m.Name == "InitializeComponent")).Statements;
            CodeAssignStatement location = statements.OfType<CodeAssignStatement>()
                .Single(s => s.Left is CodePropertyReferenceExpression p && p.PropertyName == "Location");
            CodeFieldReferenceExpression button = Assert.IsType<CodeFieldReferenceExpression>(((CodePropertyReferenceExpression)location.Left).TargetObject);
            Assert.Equal("Button1", button.FieldName);
            CodeAttachEventStatement click = Assert.Single(statements.OfType<CodeAttachEventStatement>());
            Assert.Equal("Click", click.Event.EventName);
            Assert.Equal("Button1_Click", Assert.IsType<CodeDelegateCreateExpression>(click.Listener).MethodName);
            CodeBinaryOperatorExpression anchor = (CodeBinaryOperatorExpression)statements.OfType<CodeAssignStatement>()
                .Single(s => s.Left is CodePropertyReferenceExpression p && p.PropertyName == "Anchor").Right;
            Assert.Equal(CodeBinaryOperatorType.BitwiseOr, anchor.Operator);
            Assert.Equal("Top", Assert.IsType<CodeFieldReferenceExpression>(anchor.Left).FieldName);
            Assert.Equal("Left", Assert.IsType<CodeFieldReferenceExpression>(anchor.Right).FieldName);
            CodeObjectCreateExpression font = (CodeObjectCreateExpression)statements.OfType<CodeAssignStatement>()
                .Single(s => s.Left is CodePropertyReferenceExpression p && p.PropertyName == "Font").Right;
            // IsType<float> checks that the 6F literal stays a single in the primitive expression
            // instead of becoming a double.
            Assert.Equal(6F, Assert.IsType<float>(((CodePrimitiveExpression)font.Parameters[1]).Value));
        }
    }
}
