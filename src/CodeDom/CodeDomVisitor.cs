/*
 * Walks a Fore CompileUnit from the top down: namespaces and imports, classes, fields and methods,
 * then statements and expressions, building the matching System.CodeDom objects. How a name
 * resolves depends on state shared across calls. VisitClass refills the field table before
 * visiting its methods, and VisitMethod clears the Var and parameter sets, so one instance must
 * visit one class at a time. All name lookups ignore case. Type references use the CLR type
 * resolved by the semantic phase when there is one, and the written name otherwise. Any node kind
 * without a case here throws NotSupportedException, naming the node's location.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;
using Dorlalix.Fore.Ast;

namespace Dorlalix.P5.Forms.Core.CodeDom
{
    /// <summary>
    /// Turns a Fore syntax tree, after the semantic phase, into CodeDom for Mono's designer
    /// loader.
    /// </summary>
    public class CodeDomVisitor
    {
        /// <summary>The fields of the class being visited, by name ignoring case, to the name as declared.</summary>
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The Vars and the parameters of the method being visited.</summary>
        private readonly HashSet<string> variables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Kept apart from variables so that VisitName can emit an argument reference rather than a
        /// variable reference; a Var with the same name as a parameter wins.
        /// </summary>
        private readonly HashSet<string> parameters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Builds the CodeDom of a compile unit: a CodeNamespace with its imports for each NamespacesDecl.</summary>
        public CodeCompileUnit VisitCompileUnit(Dorlalix.Fore.Ast.CompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            CodeCompileUnit result = new CodeCompileUnit();
            foreach (NamespacesDecl ns in unit.NamespacesList)
            {
                CodeNamespace codeNamespace = new CodeNamespace(ns.Name.ToString());
                foreach (ImportDecl import in ns.ImportNames)
                    codeNamespace.Imports.Add(new CodeNamespaceImport(import.Name.ToString()));
                foreach (ClassDecl classDecl in ns.ClassList)
                    codeNamespace.Types.Add(VisitClass(classDecl));
                result.Namespaces.Add(codeNamespace);
            }
            return result;
        }

        #region Declarations

        private CodeTypeDeclaration VisitClass(ClassDecl node)
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration(node.Name.ToString());
            type.IsClass = true;
            // Only the Partial and Public bits are read; every non-public class becomes NotPublic.
            type.IsPartial = (node.TotalModifers & Modifiers.Partial) != 0;
            type.TypeAttributes = (node.TotalModifers & Modifiers.Public) != 0 ? TypeAttributes.Public : TypeAttributes.NotPublic;
            foreach (TypeDescriptor baseType in node.BaseList)
                type.BaseTypes.Add(TypeReference(baseType));

            // Cleared per class so methods see only their own class's fields. It must be filled
            // before the methods are visited because VisitName and VisitMember consult it.
            fields.Clear();
            foreach (FieldDecl field in node.FieldList)
            {
                // The indexer overwrites silently on a repeated name, so a later field with the
                // same name in another case replaces the earlier spelling.
                fields[field.Name.Text] = field.Name.Text;
                type.Members.Add(new CodeMemberField(TypeReference(field.Type), field.Name.Text) { Attributes = Attributes(field.Modifiers) });
            }
            foreach (MethodDecl method in node.MethodList)
                type.Members.Add(VisitMethod(method));
            return type;
        }

        private CodeMemberMethod VisitMethod(MethodDecl node)
        {
            // A constructor gets a CodeConstructor and no name.
            CodeMemberMethod method = node.Kind == MethodKind.Constructor
                ? new CodeConstructor()
                : new CodeMemberMethod { Name = node.Name.Text };
            method.Attributes = Attributes(node.Modifiers);
            // With no return type, the CodeDom default of void is kept.
            if (node.ReturnType != null)
                method.ReturnType = TypeReference(node.ReturnType);

            // Vars are added as their statements are visited, so a name used before its Var
            // resolves as a field or property of Self.
            variables.Clear();
            parameters.Clear();
            foreach (ParameterDecl parameter in node.Parameters)
            {
                parameters.Add(parameter.ParamName.Text);
                method.Parameters.Add(new CodeParameterDeclarationExpression(TypeReference(parameter.TypeName), parameter.ParamName.Text));
            }
            foreach (Statement statement in node.Statements)
                method.Statements.Add(VisitStatement(statement));
            return method;
        }

        /// <summary>
        /// Public is tested first, so Public|Protected gives Public, and Protected|Friend together
        /// gives FamilyOrAssembly. Members that are not Shared get Final, so no member is emitted
        /// as virtual.
        /// </summary>
        private static MemberAttributes Attributes(Modifiers modifiers)
        {
            MemberAttributes access;
            if ((modifiers & Modifiers.Public) != 0)
                access = MemberAttributes.Public;
            else if ((modifiers & (Modifiers.Protected | Modifiers.Friend)) == (Modifiers.Protected | Modifiers.Friend))
                access = MemberAttributes.FamilyOrAssembly;
            else if ((modifiers & Modifiers.Protected) != 0)
                access = MemberAttributes.Family;
            else if ((modifiers & Modifiers.Friend) != 0)
                access = MemberAttributes.Assembly;
            else
                access = MemberAttributes.Private;
            return access | ((modifiers & Modifiers.Shared) != 0 ? MemberAttributes.Static : MemberAttributes.Final);
        }

        #endregion

        #region Statements and expressions

        private CodeStatement VisitStatement(Statement node)
        {
            switch (node)
            {
                case VarStatement var:
                    // Added before Init is visited, so a name inside the initializer that matches
                    // this Var already resolves to the variable.
                    variables.Add(var.Name.Text);
                    return new CodeVariableDeclarationStatement(TypeReference(var.Type), var.Name.Text)
                    {
                        InitExpression = var.Init == null ? null : VisitExpression(var.Init)
                    };
                case AssignStatement assign:
                    return new CodeAssignStatement(VisitExpression(assign.Left), VisitExpression(assign.Right));
                case EventStatement ev:
                    // The event's target expression is visited like any other, so
                    // Self.button1.Click targets the field button1 of this.
                    CodeEventReferenceExpression target = new CodeEventReferenceExpression(VisitExpression(ev.Event.Target), ev.Event.Name);
                    CodeExpression listener = VisitExpression(ev.Handler);
                    return ev.IsRemove
                        ? (CodeStatement)new CodeRemoveEventStatement(target, listener)
                        : new CodeAttachEventStatement(target, listener);
                case ExpressionStatement expression:
                    return new CodeExpressionStatement(VisitExpression(expression.Expression));
            }
            // Any other statement kind has no CodeDom form here.
            throw new NotSupportedException("No CodeDom for " + node.GetType().Name + " at " + node.Location + ".");
        }

        private CodeExpression VisitExpression(Expression node)
        {
            // A name or a dotted name that names a type.
            if (node.TypeRef != null && (node is NameExpression || node is MemberExpression))
                return new CodeTypeReferenceExpression(TypeReference(node.TypeRef));
            switch (node)
            {
                case SelfExpression _:
                    return new CodeThisReferenceExpression();
                case LiteralExpression literal:
                    return new CodePrimitiveExpression(literal.Value);
                case NameExpression name:
                    return VisitName(name.Name);
                case MemberExpression member:
                    return VisitMember(member);
                case InvokeExpression invoke:
                    return VisitInvoke(invoke);
                case NewExpression create:
                    return VisitNew(create);
                case NewArrayExpression array:
                    CodeTypeReference type = TypeReference(array.Type);
                    // The CodeDom array creation wants the element type; ArrayElementType is null
                    // when the written type was not an array, so the type itself is used.
                    CodeArrayCreateExpression createArray = new CodeArrayCreateExpression(type.ArrayElementType ?? type);
                    foreach (Expression item in array.Items)
                        createArray.Initializers.Add(VisitExpression(item));
                    return createArray;
                case CastExpression cast:
                    return new CodeCastExpression(TypeReference(cast.Type), VisitExpression(cast.Operand));
                case OrExpression or:
                    return new CodeBinaryOperatorExpression(VisitExpression(or.Left), CodeBinaryOperatorType.BitwiseOr, VisitExpression(or.Right));
            }
            throw new NotSupportedException("No CodeDom for " + node.GetType().Name + " at " + node.Location + ".");
        }

        /// <summary>A plain name: a Var, a parameter, or a field or property of Self.</summary>
        private CodeExpression VisitName(string name)
        {
            // Lookup order is Var, then parameter, then field; any other name, e.g. an undeclared
            // Text, becomes the property this.Text.
            if (variables.Contains(name))
                return new CodeVariableReferenceExpression(name);
            if (parameters.Contains(name))
                return new CodeArgumentReferenceExpression(name);
            if (fields.TryGetValue(name, out string field))
                return new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field);
            return new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), name);
        }

        /// <summary>Self.X for a field X of the class and T.X for a field or enum member of a type; else a property.</summary>
        private CodeExpression VisitMember(MemberExpression node)
        {
            // Self.X emits the field's declared spelling whatever case was written.
            if (node.Target is SelfExpression && fields.TryGetValue(node.Name, out string field))
                return new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field);
            CodeExpression target = VisitExpression(node.Target);
            // A public static field of the target's CLR type, found ignoring case, gives a field
            // reference with the CLR spelling. Enum members are such fields, so DockStyle.Fill
            // becomes a field reference, while a static property falls through to a property
            // reference.
            FieldInfo staticField = node.Target.TypeRef == null || node.Target.TypeRef.ClrType == null ? null
                : node.Target.TypeRef.ClrType.GetField(node.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (staticField != null)
                return new CodeFieldReferenceExpression(target, staticField.Name);
            return new CodePropertyReferenceExpression(target, node.Name);
        }

        private CodeExpression VisitInvoke(InvokeExpression node)
        {
            CodeMethodReferenceExpression method;
            // A dotted target calls the member on the visited target; a plain name calls a method
            // of this.
            if (node.Target is MemberExpression member)
                method = new CodeMethodReferenceExpression(VisitExpression(member.Target), member.Name);
            else if (node.Target is NameExpression name)
            {
                // TypeOf(T), as the generator writes a CodeTypeOfExpression.
                if (name.Name.Equals("TypeOf", StringComparison.OrdinalIgnoreCase) && node.Arguments.Count == 1 && node.Arguments[0].TypeRef != null)
                    return new CodeTypeOfExpression(TypeReference(node.Arguments[0].TypeRef));
                // A plain call of any other name is a method of Self.
                method = new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), name.Name);
            }
            else
                throw new NotSupportedException("No CodeDom for a call of " + node.Target.GetType().Name + " at " + node.Location + ".");

            CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(method);
            foreach (Expression argument in node.Arguments)
                invoke.Parameters.Add(VisitExpression(argument));
            return invoke;
        }

        /// <summary>New D(e.M) with D a delegate type is a delegate creation; any other New an object creation.</summary>
        private CodeExpression VisitNew(NewExpression node)
        {
            CodeTypeReference type = TypeReference(node.Type);
            Type clrType = node.Type.Type == null ? null : node.Type.Type.ClrType;
            // For example, New System.EventHandler(Self.button1_Click) becomes a delegate creation
            // of EventHandler on this with method button1_Click. Any other argument shape is an
            // object creation.
            if (clrType != null && typeof(Delegate).IsAssignableFrom(clrType) && node.Arguments.Count == 1
                && node.Arguments[0] is MemberExpression handler)
                return new CodeDelegateCreateExpression(type, VisitExpression(handler.Target), handler.Name);

            CodeObjectCreateExpression create = new CodeObjectCreateExpression(type);
            foreach (Expression argument in node.Arguments)
                create.Parameters.Add(VisitExpression(argument));
            return create;
        }

        #endregion

        #region Types

        /// <summary>A type by its CLR full name where resolved ('+' for nested types), else as written.</summary>
        private static CodeTypeReference TypeReference(TypeName name)
        {
            // A written array whose resolved type is not already an array is wrapped to rank 1; a
            // resolved array type already carries its rank.
            CodeTypeReference type = name.Type != null ? TypeReference(name.Type) : new CodeTypeReference(name.Name.ToString());
            return name.IsArray && type.ArrayRank == 0 ? new CodeTypeReference(type, 1) : type;
        }

        private static CodeTypeReference TypeReference(TypeDescriptor type)
        {
            return type.ClrType == null ? new CodeTypeReference(type.Name) : new CodeTypeReference(type.ClrType);
        }

        #endregion
    }
}
