/*
 * Merges every declaration of one named class across a compiled Fore program into a single
 * namespace and class, keeping only what the form designer needs. Process(Program) walks each
 * compile unit and its namespaces. A namespace holding a class whose name matches, compared
 * case-insensitively, gives its name and imports, and each such class is folded into the shared
 * formClass. The shared namespace and class are attached to the result only after all units have
 * been visited.
 */
using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Util;

namespace Dorlalix.P5.Forms.Core.CodeDom
{
    /// <summary>
    /// 默认的AST处理规则，Form类对应的AST会被提取出来
    /// </summary>
    public class DefaultAstProcessor : IAstProcessor
    {
        /// <summary>
        /// Compared case-insensitively with each class name; a null name matches no class, and the
        /// result then holds an empty class.
        /// </summary>
        readonly string formClassName ;
        /// <summary>
        /// Only fields whose location file name equals this one exactly are kept, so fields
        /// declared in other files are dropped.
        /// </summary>
        private string designerFileName;
        /// <summary>
        /// Result objects that are filled across calls; every matching class declaration in every
        /// unit is merged into formClass, so partial declarations of the form end up as one class.
        /// </summary>
        private readonly Dorlalix.Fore.Ast.CompileUnit codeDomAst = new Dorlalix.Fore.Ast.CompileUnit();
        private readonly Dorlalix.Fore.Ast.NamespacesDecl formNamespace = new Dorlalix.Fore.Ast.NamespacesDecl();
        private readonly ClassDecl formClass = new ClassDecl();


        public DefaultAstProcessor(string formClassName,string designerFileName)
        {
            this.formClassName = formClassName;
            this.designerFileName = designerFileName;
        }
        #region Implementation of IAstProcessor
        
        public Dorlalix.Fore.Ast.CompileUnit Process(Dorlalix.Fore.Ast.Program program)
        {
            

            foreach (CompileUnit compileUnit in program.CompileUnits)
                Process(compileUnit);
            
            // Each call appends these same objects again, so one instance serves a single
            // Process(Program) call.
            formNamespace.ClassList.Add(formClass);
            codeDomAst.NamespacesList.Add(formNamespace);
            return codeDomAst;
        }

        public void Process(Dorlalix.Fore.Ast.CompileUnit compileUnit)
        {
            foreach (NamespacesDecl namespacesDecl in compileUnit.NamespacesList)
                Process(namespacesDecl);
        }

        #endregion

        private void Process(Dorlalix.Fore.Ast.NamespacesDecl node)
        {
            foreach (Dorlalix.Fore.Ast.ClassDecl classDecl in node.ClassList)
            {
                if (classDecl.Name.ToString().Equals(formClassName, StringComparison.InvariantCultureIgnoreCase))
                {
                    
                    // The namespace name comes from the first matching namespace that has one;
                    // later matching namespaces add only their imports.
                    if (string.IsNullOrEmpty(formNamespace.Name.ToString()))
                    {
                        formNamespace.Name = node.Name;
                    }

                    foreach (ImportDecl id in node.ImportNames)
                    {
                        // An import is skipped when Contains finds it already present, when its
                        // name is empty, or when it is FORE.COMPILER in any letter case.
                        if ((!formNamespace.ImportNames.Contains(id)) && (!string.IsNullOrEmpty(id.Name.ToString()))&&
                            (!id.Name.ToString().Equals("FORE.COMPILER", StringComparison.InvariantCultureIgnoreCase)))
                            formNamespace.ImportNames.Add(id);
                    }
                    Process(classDecl);
                }
            }
        }

        private void Process(Dorlalix.Fore.Ast.ClassDecl node)
        {
            // Modifiers, name and original value are overwritten by each merged declaration, so
            // the last matching one wins.
            formClass.TotalModifers = node.TotalModifers;
            // The field and base lists are filled in place only when they are List instances; for
            // any other list type that step is skipped.
            System.Collections.Generic.List<FieldDecl> fieldlist = formClass.FieldList as System.Collections.Generic.List<FieldDecl>;
            if (fieldlist != null)
            {
                foreach (FieldDecl fd in node.FieldList)
                {
                    
                    if (fd.Location.FileName == designerFileName)
                    {
                        fieldlist.Add(fd);
                    }
                }
            }
            System.Collections.Generic.List<TypeDescriptor> baselist = formClass.BaseList as System.Collections.Generic.List<TypeDescriptor>;
            if (baselist != null)
            {
                foreach (TypeDescriptor td in node.BaseList)
                {
                    // Bases are deduplicated because several partial declarations may name the
                    // same base.
                    if (!baselist.Contains(td))
                        baselist.Add(td);
                }
            }
            formClass.Name = node.Name;
            formClass.OriginalValue = node.OriginalValue;
            foreach (MethodDecl md in node.MethodList)
            {
                // Only the first InitializeComponent of each declaration is taken, matched
                // case-insensitively; all other methods, constructors included, are left out.
                if (md.Name.Text.Equals("InitializeComponent", StringComparison.InvariantCultureIgnoreCase))
                {
                    formClass.MethodList.Add(md);
                    break;
                }
            }
        }



    }
}
