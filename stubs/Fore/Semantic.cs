// Stand-in for the maker's Fore compiler (which can't be had here): the semantic phase, which resolves type names.
using System;
using System.Collections.Generic;
using System.Reflection;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Message;

namespace Dorlalix.Fore
{
    /// <summary>Resolves the type names of the tree against the references and the classes of the sources.</summary>
    internal class SemanticAnalyzer
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();
        private readonly List<AbstractMessage> messages;
        private readonly Dictionary<string, TypeDescriptor> sourceTypes = new Dictionary<string, TypeDescriptor>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TypeDescriptor> simpleNames = new Dictionary<string, TypeDescriptor>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<ClassDecl, TypeDescriptor> classTypes = new Dictionary<ClassDecl, TypeDescriptor>();
        private readonly Dictionary<TypeDescriptor, HashSet<string>> fieldNames = new Dictionary<TypeDescriptor, HashSet<string>>();
        private readonly Dictionary<string, Type> clrTypes = new Dictionary<string, Type>();

        // What a name in the class being analysed can mean.
        private List<string> prefixes;
        private HashSet<string> fields, locals;

        public SemanticAnalyzer(CompilationConfig config, List<AbstractMessage> messages)
        {
            this.messages = messages;
            IList<Assembly> loaded = null;
            try
            {
                loaded = config.ReferenceLoader == null ? null : config.ReferenceLoader.Load(config.References);
            }
            catch (Exception)
            {
            }
            foreach (Assembly a in new List<Assembly>(loaded ?? config.References) { typeof(object).Assembly })
                if (a != null && !assemblies.Contains(a))
                    assemblies.Add(a);
        }

        public void Run(Ast.Program program)
        {
            CollectClasses(program);
            foreach (CompileUnit unit in program.CompileUnits)
            {
                try
                {
                    foreach (NamespacesDecl ns in unit.NamespacesList)
                        AnalyseNamespace(ns);
                }
                catch (Exception e)
                {
                    messages.Add(new CompileError(unit.Location, "Internal error in the semantic phase: " + e.Message));
                }
            }
        }

        /// <summary>One descriptor a class name, shared by its partial declarations.</summary>
        private void CollectClasses(Ast.Program program)
        {
            Dictionary<string, List<ClassDecl>> partials = new Dictionary<string, List<ClassDecl>>(StringComparer.OrdinalIgnoreCase);
            List<string> order = new List<string>();
            foreach (CompileUnit unit in program.CompileUnits)
                foreach (NamespacesDecl ns in unit.NamespacesList)
                    foreach (ClassDecl c in ns.ClassList)
                    {
                        string name = ns.Name.Names.Count == 0 ? c.Name.ToString() : ns.Name + "." + c.Name;
                        if (!partials.ContainsKey(name))
                        {
                            partials[name] = new List<ClassDecl>();
                            order.Add(name);
                        }
                        partials[name].Add(c);
                    }
            foreach (string name in order)
            {
                List<ClassDecl> decls = partials[name];
                TypeDescriptor type = new TypeDescriptor(name, decls.Find(d => d.BaseNames.Count > 0) ?? decls[0]);
                sourceTypes[name] = type;
                string simple = decls[0].Name.ToString();
                if (!simpleNames.ContainsKey(simple))
                    simpleNames[simple] = type;
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (ClassDecl d in decls)
                {
                    classTypes[d] = type;
                    foreach (FieldDecl f in d.FieldList)
                        names.Add(f.Name.Text);
                }
                fieldNames[type] = names;
            }
        }

        private void AnalyseNamespace(NamespacesDecl ns)
        {
            prefixes = new List<string>();
            foreach (ImportDecl import in ns.ImportNames)
                prefixes.Add(import.Name.ToString());
            for (int i = ns.Name.Names.Count; i > 0; i--)
                prefixes.Add(string.Join(".", ns.Name.Names.GetRange(0, i)));
            foreach (ClassDecl c in ns.ClassList)
            {
                TypeDescriptor self = classTypes[c];
                fields = fieldNames[self];
                foreach (TypeName b in c.BaseNames)
                {
                    TypeDescriptor type = Resolve(b);
                    if (type == null || c.BaseList.Contains(type))
                        continue;
                    if (type.ClrType == null && type.IsDerivedFrom(self))
                        messages.Add(new CompileError(b.Location, "Circular base class '" + b + "'"));
                    else
                        c.BaseList.Add(type);
                }
                foreach (FieldDecl f in c.FieldList)
                    Resolve(f.Type);
                foreach (MethodDecl m in c.MethodList)
                    AnalyseMethod(m);
            }
        }

        private void AnalyseMethod(MethodDecl m)
        {
            locals = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ParameterDecl p in m.Parameters)
            {
                Resolve(p.TypeName);
                locals.Add(p.ParamName.Text);
            }
            Resolve(m.ReturnType);
            foreach (Statement s in m.Statements)
            {
                if (s is VarStatement v)
                {
                    Resolve(v.Type);
                    Visit(v.Init);
                    locals.Add(v.Name.Text);
                }
                else if (s is AssignStatement a)
                {
                    Visit(a.Left);
                    Visit(a.Right);
                }
                else if (s is EventStatement ev)
                {
                    Visit(ev.Event);
                    Visit(ev.Handler);
                }
                else if (s is ExpressionStatement x)
                    Visit(x.Expression);
            }
        }

        private void Visit(Expression e)
        {
            List<Expression> chain = NameChain(e);
            if (chain != null)
                MarkType(chain);
            else if (e is MemberExpression member)
                Visit(member.Target);
            else if (e is InvokeExpression call)
            {
                Visit(call.Target);
                call.Arguments.ForEach(Visit);
            }
            else if (e is NewExpression create)
            {
                Resolve(create.Type);
                create.Arguments.ForEach(Visit);
            }
            else if (e is NewArrayExpression array)
            {
                Resolve(array.Type);
                array.Items.ForEach(Visit);
            }
            else if (e is CastExpression cast)
            {
                Visit(cast.Operand);
                Resolve(cast.Type);
            }
            else if (e is OrExpression either)
            {
                Visit(either.Left);
                Visit(either.Right);
            }
        }

        /// <summary>The nodes of a dotted name (a NameExpression, then MemberExpressions), root first; else null.</summary>
        private static List<Expression> NameChain(Expression e)
        {
            List<Expression> chain = new List<Expression>();
            while (e is MemberExpression)
            {
                chain.Insert(0, e);
                e = ((MemberExpression)e).Target;
            }
            if (!(e is NameExpression))
                return null;
            chain.Insert(0, e);
            return chain;
        }

        /// <summary>Sets TypeRef on the node of the longest prefix that names a type, unless the root is a value.</summary>
        private void MarkType(List<Expression> chain)
        {
            string root = ((NameExpression)chain[0]).Name;
            if (locals.Contains(root) || fields.Contains(root))
                return;
            List<string> names = new List<string> { root };
            for (int i = 1; i < chain.Count; i++)
                names.Add(names[i - 1] + "." + ((MemberExpression)chain[i]).Name);
            for (int i = chain.Count - 1; i >= 0; i--)
                if ((chain[i].TypeRef = Lookup(names[i])) != null)
                    return;
        }

        /// <summary>Sets and returns the type of a type name; an unknown one is an error at its location.</summary>
        private TypeDescriptor Resolve(TypeName name)
        {
            if (name == null)
                return null;
            TypeDescriptor type = Lookup(name.Name.ToString());
            if (type != null && name.IsArray)
                type = ArrayOf(type);
            if (type == null)
                messages.Add(new CompileError(name.Location, "Unknown type '" + name + "'"));
            name.Type = type;
            return type;
        }

        /// <summary>A name as written, then behind each Imports (and the enclosing namespace), then a source class by its simple name.</summary>
        private TypeDescriptor Lookup(string name)
        {
            if (name.Length == 0)
                return null;
            List<string> candidates = new List<string> { name };
            foreach (string prefix in prefixes)
                candidates.Add(prefix + "." + name);
            foreach (string candidate in candidates)
            {
                TypeDescriptor type;
                if (sourceTypes.TryGetValue(candidate, out type))
                    return type;
                Type clr = FindClrType(candidate);
                if (clr != null)
                    return TypeDescriptorManager.GetTypeDescriptor(clr);
            }
            TypeDescriptor simple;
            return name.IndexOf('.') < 0 && simpleNames.TryGetValue(name, out simple) ? simple : null;
        }

        /// <summary>A CLR type of the assemblies; a nested type also with its trailing dots read as '+'.</summary>
        private Type FindClrType(string name)
        {
            Type found;
            if (clrTypes.TryGetValue(name, out found))
                return found;
            string[] parts = name.Split('.');
            for (int i = parts.Length; i > 0 && found == null; i--)
            {
                string clrName = string.Join(".", parts, 0, i);
                if (i < parts.Length)
                    clrName += "+" + string.Join("+", parts, i, parts.Length - i);
                foreach (Assembly a in assemblies)
                {
                    try { found = a.GetType(clrName, false); }
                    catch (Exception) { found = null; }
                    if (found != null)
                        break;
                }
            }
            clrTypes[name] = found;
            return found;
        }

        /// <summary>A CLR array type, or (for a class of the sources) a descriptor of its own.</summary>
        private static TypeDescriptor ArrayOf(TypeDescriptor element)
        {
            return element.ClrType != null ? TypeDescriptorManager.GetTypeDescriptor(element.ClrType.MakeArrayType())
                : new TypeDescriptor(element.Name + "[]", new ClassDecl { Name = new QualifiedName(element.Name + "[]") });
        }
    }
}
