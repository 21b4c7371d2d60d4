using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dorlalix.P5.Forms.Core.CodeDom
{
    /// <summary>
    /// Writes CodeDom as the Fore subset that CodeDomVisitor reads back: four
    /// spaces a level, the Imports on top, no Namespace block for the default namespace.
    /// </summary>
    public class ForeNetCodeGenerator
    {
        /// <summary>
        /// Reserved words that IsValidIdentifier rejects in any case, so "end" is refused like
        /// "End".
        /// </summary>
        private static readonly HashSet<string> keywords = new HashSet<string>(new[]
        {
            "Imports", "Namespace", "End", "Class", "Public", "Private", "Protected", "Friend", "Partial", "Shared",
            "Sub", "Function", "Constructor", "Begin", "Var", "Self", "New", "As", "Or", "True", "False", "Null"
        }, StringComparer.OrdinalIgnoreCase);

        private readonly string defaultNamespace;
        /// <summary>
        /// Set at the start of each GenerateCodeFromCompileUnit call. level counts four-space
        /// indents added by WriteLine.
        /// </summary>
        private TextWriter output;
        private int level;

        /// <summary>
        /// With no default namespace, only a namespace with an empty name is written without a
        /// Namespace block.
        /// </summary>
        public ForeNetCodeGenerator() : this(null)
        {
        }

        /// <param name="defaultNamespace">The namespace written without a Namespace block.</param>
        public ForeNetCodeGenerator(string defaultNamespace)
        {
            this.defaultNamespace = defaultNamespace;
        }

        /// <summary>True for a Fore name (a letter or '_', then letters, digits or '_') that is no keyword, in any case.</summary>
        public bool IsValidIdentifier(string value)
        {
            // For example "_x1" is valid, while "1x" and "self" are not.
            return !string.IsNullOrEmpty(value) && (char.IsLetter(value[0]) || value[0] == '_')
                   && value.All(c => char.IsLetterOrDigit(c) || c == '_') && !keywords.Contains(value);
        }

        /// <summary>Writes the unit as one Fore file; the options are not used.</summary>
        public void GenerateCodeFromCompileUnit(CodeCompileUnit unit, TextWriter writer, CodeGeneratorOptions options)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            if (writer == null)
                throw new ArgumentNullException("writer");
            output = writer;
            level = 0;

            // Imports from every namespace go into one list, with empty names dropped and
            // duplicates removed in first-seen order.
            List<string> imports = unit.Namespaces.Cast<CodeNamespace>()
                .SelectMany(ns => ns.Imports.Cast<CodeNamespaceImport>().Select(i => i.Namespace))
                .Where(i => !string.IsNullOrEmpty(i)).Distinct().ToList();
            foreach (string import in imports)
                WriteLine("Imports " + import + ";");

            // first starts false when there were imports, so a blank line separates the import
            // block from what follows.
            bool first = imports.Count == 0;
            foreach (CodeNamespace ns in unit.Namespaces)
            {
                // Types in the default or an unnamed namespace are written at top level and share
                // the file-level first flag with the imports and other blocks.
                bool block = !string.IsNullOrEmpty(ns.Name) && ns.Name != defaultNamespace;
                bool firstType = true;
                if (block)
                {
                    Separate(ref first);
                    WriteLine("Namespace " + ns.Name);
                    level++;
                }
                foreach (CodeTypeDeclaration type in ns.Types)
                {
                    if (block)
                        Separate(ref firstType);
                    else
                        Separate(ref first);
                    WriteType(type);
                }
                if (block)
                {
                    level--;
                    WriteLine("End Namespace;");
                }
            }
        }

        /// <summary>A blank line before each item but the first.</summary>
        private void Separate(ref bool first)
        {
            // The flag is passed by reference so that the caller's state advances after the first
            // item.
            if (!first)
                output.WriteLine();
            first = false;
        }

        private void WriteLine(string text)
        {
            for (int i = 0; i < level; i++)
                output.Write("    ");
            output.WriteLine(text);
        }

        #region Declarations

        private void WriteType(CodeTypeDeclaration type)
        {
            string access;
            // Public and NestedPublic give Public, NestedPrivate gives Private and NestedFamily
            // gives Protected; every other visibility, NotPublic included, is written as Friend.
            switch (type.TypeAttributes & TypeAttributes.VisibilityMask)
            {
                case TypeAttributes.Public: case TypeAttributes.NestedPublic: access = "Public "; break;
                case TypeAttributes.NestedPrivate: access = "Private "; break;
                case TypeAttributes.NestedFamily: access = "Protected "; break;
                default: access = "Friend "; break;
            }
            // Base types follow ": " and are joined with ", ", e.g. "Public Partial Class Form1:
            // System.Windows.Forms.Form".
            WriteLine(access + (type.IsPartial ? "Partial " : "") + "Class " + type.Name
                      + (type.BaseTypes.Count == 0 ? "" : ": " + string.Join(", ", type.BaseTypes.Cast<CodeTypeReference>().Select(TypeName))));
            level++;

            // The fields first (Mono's serializer puts them after InitializeComponent), then a blank
            // line before each method.
            bool first = true;
            foreach (CodeMemberField field in type.Members.OfType<CodeMemberField>())
            {
                // Any field clears first, so the first method is preceded by a blank line only
                // when fields were written.
                first = false;
                WriteComments(field.Comments);
                WriteLine(Modifiers(field.Attributes) + field.Name + ": " + TypeName(field.Type) + ";");
            }
            foreach (CodeTypeMember member in type.Members)
            {
                if (member is CodeMemberField)
                    continue;
                // Members other than fields and methods, such as properties or nested types, stop
                // the write.
                if (!(member is CodeMemberMethod method))
                    throw new NotSupportedException("Fore code can't be written for " + member.GetType().Name + ".");
                Separate(ref first);
                WriteComments(member.Comments);
                WriteMethod(method, type.Name);
            }
            level--;
            WriteLine("End Class;");
        }

        private void WriteMethod(CodeMemberMethod method, string className)
        {
            // A null return type counts as void, and the three spellings of void give Sub. A
            // CodeConstructor is written as a Constructor named after the class, whatever its
            // return type.
            string returnType = method.ReturnType == null ? "System.Void" : method.ReturnType.BaseType;
            string kind = method is CodeConstructor ? "Constructor"
                : returnType == "System.Void" || returnType == "Void" || returnType == "void" ? "Sub" : "Function";
            // Parameters are joined with "; ", e.g. "Sub Click( sender : System.Object; e :
            // System.EventArgs );", and an empty list gives "()".
            string parameters = string.Join("; ", method.Parameters.Cast<CodeParameterDeclarationExpression>()
                .Select(p => p.Name + " : " + TypeName(p.Type)));
            WriteLine(Modifiers(method.Attributes) + kind + " " + (kind == "Constructor" ? className : method.Name)
                      + (parameters.Length == 0 ? "()" : "( " + parameters + " )")
                      + (kind == "Function" ? ": " + TypeName(method.ReturnType) : "") + ";");
            WriteLine("Begin");
            level++;
            foreach (CodeStatement statement in method.Statements)
                WriteStatement(statement);
            level--;
            WriteLine("End " + kind + ";");
        }

        /// <summary>
        /// Family and FamilyAndAssembly are both written as Protected. Only the Static scope adds
        /// "Shared"; Final, Abstract and Override write nothing.
        /// </summary>
        private static string Modifiers(MemberAttributes attributes)
        {
            string text;
            switch (attributes & MemberAttributes.AccessMask)
            {
                case MemberAttributes.Public: text = "Public "; break;
                case MemberAttributes.Family: case MemberAttributes.FamilyAndAssembly: text = "Protected "; break;
                case MemberAttributes.Assembly: text = "Friend "; break;
                case MemberAttributes.FamilyOrAssembly: text = "Protected Friend "; break;
                default: text = "Private "; break;
            }
            return (attributes & MemberAttributes.ScopeMask) == MemberAttributes.Static ? text + "Shared " : text;
        }

        private void WriteComments(CodeCommentStatementCollection comments)
        {
            foreach (CodeCommentStatement comment in comments)
                WriteStatement(comment);
        }

        #endregion

        #region Statements and expressions

        private void WriteStatement(CodeStatement statement)
        {
            if (statement is CodeCommentStatement comment)
            {
                // CRLF is first made LF, then a lone CR or LF also splits lines. An empty line, or
                // null text, gives a bare "//".
                foreach (string line in (comment.Comment.Text ?? "").Replace("\r\n", "\n").Split('\n', '\r'))
                    WriteLine(line.Length == 0 ? "//" : "// " + line);
            }
            else if (statement is CodeAssignStatement assign)
                WriteLine(Expression(assign.Left) + " := " + Expression(assign.Right) + ";");
            else if (statement is CodeExpressionStatement call)
                WriteLine(Expression(call.Expression) + ";");
            else if (statement is CodeVariableDeclarationStatement var)
                WriteLine("Var " + var.Name + ": " + TypeName(var.Type)
                          + (var.InitExpression == null ? "" : " := " + Expression(var.InitExpression)) + ";");
            else if (statement is CodeAttachEventStatement attach)
                WriteLine(Expression(attach.Event) + " += " + Expression(attach.Listener) + ";");
            else if (statement is CodeRemoveEventStatement remove)
                WriteLine(Expression(remove.Event) + " -= " + Expression(remove.Listener) + ";");
            else if (statement is CodeSnippetStatement snippet)
                WriteLine(snippet.Value);
            else
                throw new NotSupportedException("Fore code can't be written for " + statement.GetType().Name + ".");
        }

        private string Expression(CodeExpression e)
        {
            switch (e)
            {
                // A null target is written as Self, like this and base, so a method reference
                // without a target gives "Self.M".
                case null:
                case CodeThisReferenceExpression _:
                case CodeBaseReferenceExpression _:
                    return "Self";
                case CodePrimitiveExpression primitive:
                    return Literal(primitive.Value);
                case CodeSnippetExpression snippet:
                    return snippet.Value;
                case CodeTypeReferenceExpression type:
                    return TypeName(type.Type);
                case CodeTypeOfExpression typeOf:
                    return "TypeOf(" + TypeName(typeOf.Type) + ")";
                case CodeVariableReferenceExpression variable:
                    return variable.VariableName;
                case CodeArgumentReferenceExpression argument:
                    return argument.ParameterName;
                case CodeFieldReferenceExpression field:
                    return Expression(field.TargetObject) + "." + field.FieldName;
                case CodePropertyReferenceExpression property:
                    return Expression(property.TargetObject) + "." + property.PropertyName;
                case CodeEventReferenceExpression ev:
                    return Expression(ev.TargetObject) + "." + ev.EventName;
                case CodeMethodReferenceExpression method:
                    return Expression(method.TargetObject) + "." + method.MethodName;
                case CodeMethodInvokeExpression invoke:
                    return Expression(invoke.Method) + "(" + List(invoke.Parameters) + ")";
                case CodeDelegateCreateExpression create:
                    return "New " + TypeName(create.DelegateType) + "(" + Expression(create.TargetObject) + "." + create.MethodName + ")";
                case CodeObjectCreateExpression create:
                    return "New " + TypeName(create.CreateType) + "(" + List(create.Parameters) + ")";
                case CodeArrayCreateExpression create:
                    // Only the initializers are written; a size expression has no Fore form here.
                    // For example, a string array with two items gives New System.String[] {"a",
                    // "b"}.
                    CodeTypeReference element = create.CreateType.ArrayRank > 0 ? create.CreateType.ArrayElementType : create.CreateType;
                    return "New " + TypeName(element) + "[] {" + List(create.Initializers) + "}";
                case CodeCastExpression cast:
                    return "(" + Expression(cast.Expression) + " As " + TypeName(cast.TargetType) + ")";
                // Boolean Or is written like bitwise Or; every other operator throws.
                case CodeBinaryOperatorExpression binary when binary.Operator == CodeBinaryOperatorType.BitwiseOr
                                                            || binary.Operator == CodeBinaryOperatorType.BooleanOr:
                    return "(" + Expression(binary.Left) + " Or " + Expression(binary.Right) + ")";
            }
            throw new NotSupportedException("Fore code can't be written for " + e.GetType().Name + ".");
        }

        private string List(CodeExpressionCollection expressions)
        {
            return string.Join(", ", expressions.Cast<CodeExpression>().Select(Expression));
        }

        /// <summary>A literal that reads back as the same CLR type.</summary>
        private static string Literal(object value)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (value)
            {
                // long takes the suffix L and decimal takes M, so each reads back as its own type
                // rather than Int32.
                case null: return "Null";
                case string s: return "\"" + Escape(s, '"') + "\"";
                case char c: return "'" + Escape(c.ToString(), '\'') + "'";
                case bool b: return b ? "True" : "False";
                case int i: return i.ToString(inv);
                case long l: return l.ToString(inv) + "L";
                case decimal m: return m.ToString(inv) + "M";
                // NaN and the infinities have no digit form, so they are written as static fields
                // of System.Double.
                case double d when double.IsNaN(d) || double.IsInfinity(d):
                    return "System.Double." + (double.IsNaN(d) ? "NaN" : d > 0 ? "PositiveInfinity" : "NegativeInfinity");
                case double d:
                    // "R" round-trips the value. A whole number gets ".0" so it reads back as a
                    // double: 2.0 gives "2", then "2.0".
                    string text = Positional(d.ToString("R", inv));
                    return text.IndexOf('.') < 0 ? text + ".0" : text;
                case float f when float.IsNaN(f) || float.IsInfinity(f):
                    return "System.Single." + (float.IsNaN(f) ? "NaN" : f > 0 ? "PositiveInfinity" : "NegativeInfinity");
                // The F suffix alone marks the type, so no ".0" is added.
                case float f: return Positional(f.ToString("R", inv)) + "F";
                case byte _: case sbyte _: case short _: case ushort _: case uint _: case ulong _:
                    // No literals of the subset (Mono writes Color.FromArgb with Bytes): a cast of an Int32 or Int64.
                    return "(" + Convert.ToString(value, inv) + (value is uint || value is ulong ? "L" : "")
                           + " As " + value.GetType().FullName + ")";
            }
            // A value of any other type, e.g. a DateTime, cannot be written.
            throw new NotSupportedException("Fore code can't be written for a literal of " + value.GetType().FullName + ".");
        }

        /// <summary>A number without the exponent the subset has not: "1E-07" gives "0.0000001".</summary>
        private static string Positional(string number)
        {
            // Trace of "1E-07": the mantissa is "1", the digits are "1", there is no point, and
            // whole = 1 + (-7) = -6, giving "0." then six zeros then "1". For "1.5E+20", whole = 1
            // + 20 = 21, giving "15" then nineteen zeros.
            int e = number.IndexOf('E');
            if (e < 0)
                return number;
            string sign = number[0] == '-' ? "-" : "";
            string mantissa = number.Substring(sign.Length, e - sign.Length);
            string digits = mantissa.Replace(".", "");
            int point = mantissa.IndexOf('.');
            int whole = (point < 0 ? mantissa.Length : point) + int.Parse(number.Substring(e + 1), CultureInfo.InvariantCulture);
            if (whole <= 0)
                return sign + "0." + new string('0', -whole) + digits;
            if (whole >= digits.Length)
                return sign + digits + new string('0', whole - digits.Length);
            // The middle case puts the point inside the digits: "1.2345E+2" gives whole 3 and
            // "123.45".
            return sign + digits.Substring(0, whole) + "." + digits.Substring(whole);
        }

        private static string Escape(string text, char quote)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                // Backslash, CR, LF and tab get short escapes. The literal's own quote is escaped
                // with a backslash, so "'" needs no escape in a string.
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c == quote)
                            sb.Append('\\').Append(c);
                        else if (char.IsControl(c) || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>A CLR full name with '.' for the '+' of nested types; an array with "[]".</summary>
        private static string TypeName(CodeTypeReference type)
        {
            // Rank N writes N-1 commas, so a two-dimensional Int32 array gives "System.Int32[,]".
            // A nested "Outer+Inner" gives "Outer.Inner".
            if (type.ArrayRank > 0 && type.ArrayElementType != null)
                return TypeName(type.ArrayElementType) + "[" + new string(',', type.ArrayRank - 1) + "]";
            return type.BaseType.Replace('+', '.');
        }

        #endregion
    }
}
