// Stand-in for the maker's Fore compiler (which can't be had here): the syntax tree.
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Ast
{
    /// <summary>Modifiers of a class, field or method.</summary>
    [Flags]
    public enum Modifiers
    {
        None = 0, Public = 1, Private = 2, Protected = 4, Friend = 8, Partial = 16, Shared = 32
    }

    /// <summary>A dotted name; an empty one prints as "".</summary>
    public class QualifiedName
    {
        public List<string> Names { get; } = new List<string>();
        public FileRange Location { get; set; }

        public QualifiedName() { }
        public QualifiedName(string dotted)
        {
            if (!string.IsNullOrEmpty(dotted))
                Names.AddRange(dotted.Split('.'));
        }
        public override string ToString() { return string.Join(".", Names); }
    }

    /// <summary>The whole compiled input: one unit a code source.</summary>
    public class Program
    {
        public List<CompileUnit> CompileUnits { get; } = new List<CompileUnit>();
        public FileRange Location { get; set; }
    }

    /// <summary>One file. NamespacesList[0] holds the classes outside any Namespace block.</summary>
    public class CompileUnit
    {
        public List<NamespacesDecl> NamespacesList { get; } = new List<NamespacesDecl>();
        public FileRange Location { get; set; }
    }

    public class NamespacesDecl
    {
        public QualifiedName Name { get; set; } = new QualifiedName();
        public List<ClassDecl> ClassList { get; } = new List<ClassDecl>();
        /// <summary>The Imports of the file the namespace stands in.</summary>
        public List<ImportDecl> ImportNames { get; } = new List<ImportDecl>();
        public FileRange Location { get; set; }
    }

    /// <summary>Equal to another import of the same name, so a list's Contains drops repeats.</summary>
    public class ImportDecl
    {
        public QualifiedName Name { get; set; } = new QualifiedName();
        public FileRange Location { get; set; }

        public override bool Equals(object obj)
        {
            ImportDecl other = obj as ImportDecl;
            return other != null && other.Name.ToString() == Name.ToString();
        }
        public override int GetHashCode() { return Name.ToString().GetHashCode(); }
    }

    public class ClassDecl
    {
        public QualifiedName Name { get; set; } = new QualifiedName();
        public Modifiers TotalModifers { get; set; }
        /// <summary>Base types as written; the semantic phase fills BaseList from them.</summary>
        public List<TypeName> BaseNames { get; } = new List<TypeName>();
        public IList<TypeDescriptor> BaseList { get; } = new List<TypeDescriptor>();
        public IList<FieldDecl> FieldList { get; } = new List<FieldDecl>();
        public List<MethodDecl> MethodList { get; } = new List<MethodDecl>();
        /// <summary>The source text of the class header.</summary>
        public string OriginalValue { get; set; }
        public FileRange Location { get; set; }
    }

    /// <summary>A type as written (QualName, "[]" for an array) and, after the semantic phase, resolved.</summary>
    public class TypeName
    {
        public QualifiedName Name { get; set; } = new QualifiedName();
        public bool IsArray { get; set; }
        public TypeDescriptor Type { get; set; }
        public FileRange Location { get; set; }
        public override string ToString() { return Name + (IsArray ? "[]" : ""); }
    }

    public class FieldDecl
    {
        public Token Name { get; set; }
        public Modifiers Modifiers { get; set; }
        public TypeName Type { get; set; }
        public FileRange Location { get; set; }
    }

    public enum MethodKind { Sub, Function, Constructor }

    public class MethodDecl
    {
        public Token Name { get; set; }
        public Modifiers Modifiers { get; set; }
        public MethodKind Kind { get; set; }
        public List<ParameterDecl> Parameters { get; } = new List<ParameterDecl>();
        /// <summary>Null for a Sub or a Constructor.</summary>
        public TypeName ReturnType { get; set; }
        public List<Statement> Statements { get; } = new List<Statement>();
        public FileRange Location { get; set; }
    }

    public class ParameterDecl
    {
        public Token ParamName { get; set; }
        public TypeName TypeName { get; set; }
        /// <summary>The resolved type: TypeDescriptorManager's instance for a CLR type.</summary>
        public TypeDescriptor Type { get { return TypeName == null ? null : TypeName.Type; } }
        public FileRange Location { get; set; }
    }

    // Statements

    public abstract class Statement
    {
        public FileRange Location { get; set; }
    }

    /// <summary>Var Name: Type [:= Init];</summary>
    public class VarStatement : Statement
    {
        public Token Name { get; set; }
        public TypeName Type { get; set; }
        public Expression Init { get; set; }
    }

    /// <summary>Left := Right;</summary>
    public class AssignStatement : Statement
    {
        public Expression Left { get; set; }
        public Expression Right { get; set; }
    }

    /// <summary>Event += Handler; or Event -= Handler; Event is a MemberExpression (target.E).</summary>
    public class EventStatement : Statement
    {
        public MemberExpression Event { get; set; }
        public Expression Handler { get; set; }
        public bool IsRemove { get; set; }
    }

    /// <summary>Expression; (a call)</summary>
    public class ExpressionStatement : Statement
    {
        public Expression Expression { get; set; }
    }

    // Expressions

    public abstract class Expression
    {
        public FileRange Location { get; set; }
        /// <summary>Set by the semantic phase when this name or dotted name names a type.</summary>
        public TypeDescriptor TypeRef { get; set; }
    }

    public class SelfExpression : Expression { }

    /// <summary>A plain name: a Var, a member of Self, or a type.</summary>
    public class NameExpression : Expression
    {
        public string Name { get; set; }
    }

    /// <summary>Target.Name</summary>
    public class MemberExpression : Expression
    {
        public Expression Target { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Target(Arguments); Target is a NameExpression (a method of Self) or a MemberExpression.</summary>
    public class InvokeExpression : Expression
    {
        public Expression Target { get; set; }
        public List<Expression> Arguments { get; } = new List<Expression>();
    }

    /// <summary>New Type(Arguments)</summary>
    public class NewExpression : Expression
    {
        public TypeName Type { get; set; }
        public List<Expression> Arguments { get; } = new List<Expression>();
    }

    /// <summary>New Type[] { Items }; Type is the array type (IsArray).</summary>
    public class NewArrayExpression : Expression
    {
        public TypeName Type { get; set; }
        public List<Expression> Items { get; } = new List<Expression>();
    }

    /// <summary>(Operand As Type)</summary>
    public class CastExpression : Expression
    {
        public Expression Operand { get; set; }
        public TypeName Type { get; set; }
    }

    /// <summary>Left Or Right (bitwise or of flags)</summary>
    public class OrExpression : Expression
    {
        public Expression Left { get; set; }
        public Expression Right { get; set; }
    }

    /// <summary>A literal: string, bool, null, Int32, Int64, Double, Single, Decimal or Char; a "-" before a number is folded in.</summary>
    public class LiteralExpression : Expression
    {
        public object Value { get; set; }
    }
}
