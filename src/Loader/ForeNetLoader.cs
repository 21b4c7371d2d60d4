/*
 * Loads a form into a CodeDom designer from Fore source texts and writes the designed form back as
 * code. With no sources, Parse builds a default form. Otherwise it compiles all sources up to
 * semantic checks, extracts the form class with DefaultAstProcessor, converts it with
 * CodeDomVisitor and caches the unit. The loading flag, set in BeginLoad and cleared in OnEndLoad,
 * makes later parses during flushes return that cached unit. Parse and OnEndLoad record compile
 * and designer errors in public flags; exceptions from compiling or extracting are thrown on.
 * Write renames, trims and regenerates the unit into the code writer.
 */
namespace Dorlalix.P5.Forms.Core.Loader
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Collections.Generic;
    using System.Collections;

    using Dorlalix.P5.Forms.Core.Util;
    using Dorlalix.P5.Forms.Core.CodeDom;
    using Dorlalix.P5.Forms.Core.Host;
    using Dorlalix.P5.Forms;
    using Dorlalix.P5.Forms.Core;

    using Dorlalix.Fore;
    using Dorlalix.Fore.Lexer;
    using Dorlalix.Fore.Ast;
    using Dorlalix.Fore.Util;
    using Dorlalix.Fore.Message;

    /// <summary>
    /// Загружает дизайнер, когда открывается файл решения;
    /// Также загружает дизайнер с новой формой;
    /// </summary>
    internal class ForeNetLoader : CodeDomDesignerLoader
    {

        /// <summary>
        /// Copied from the constructor's list; an empty list means a new form is created instead of
        /// compiled.
        /// </summary>
        private List<ICodeSource> codeSourceList;
        /// <summary>
        /// Receives the generated code in Write, which also casts it to StringCodeWriter, so it
        /// must be one.
        /// </summary>
        private ICodeWriter codeWriter;
        /// <summary> С нуля создание </summary>
        private bool creation;
        /// <summary>
        /// Registered on the design surface in the constructor and also returned by the
        /// TypeResolutionService override.
        /// </summary>
        private ITypeResolutionService typeResolutionService;
        /// <summary>
        /// Set in BeginLoad before the base call, because Initialize reads it while the base load
        /// runs.
        /// </summary>
        private IDesignerLoaderHost designerLoaderHost;
        /// <summary>
        /// Supplies references, default namespace and the designer source name to Parse, and
        /// receives the form class name that Parse finds.
        /// </summary>
        private ForeNetHostControlInfo hostControlInfo;

        /// <summary>
        /// Set by Parse when a compile error lies in the designer file; Parse then returns no unit,
        /// and OnEndLoad records no designer error.
        /// </summary>
        private CompilationResult errorCompilationResult;
        private bool isCompileError = false;

        /// <summary>
        /// Set by OnEndLoad from the load's error collection.
        /// </summary>
        private bool isDesignerLoadError = false;
        private string designerLoadErrorMsg;

        /// <summary>
        /// True from BeginLoad until OnEndLoad; Parse uses it to tell a load from a later flush.
        /// </summary>
        private bool loading = false;
        /// <summary> Unit of the load </summary>
        private CodeCompileUnit parsedUnit;

        /// <summary>
        /// Reports the flag set in BeginLoad and cleared in OnEndLoad.
        /// </summary>
        public override bool Loading
        {
            get
            {
                return loading;
            }
        }

        /// <summary>
        /// Признак изменения;
        /// </summary>
        public bool IsDesignerModified
        {
            get
            {
                // Passes through to the base loader's Modified flag.
                return Modified;
            }
            set
            {
                Modified = value;
            }
        }

        /// <summary>
        /// Признак ошибки компиляции ForeNETForm;
        /// </summary>
        public bool IsCompileError
        {
            get
            {
                return isCompileError;
            }
            set
            {
                isCompileError = value;
            }
        }

        /// <summary>
        /// результат компиляции при ошибках;
        /// </summary>
        public CompilationResult ErrorCompilationResult
        {
            get
            {
                return errorCompilationResult;
            }
            set
            {
                errorCompilationResult = value;
            }
        }
        /// <summary>
        /// Признак Ошибки при построении дизайнера;
        /// </summary>
        public bool IsDesignerLoadError
        {
            get
            {
                return isDesignerLoadError;
            }
            set
            {
                isDesignerLoadError = value;
            }
        }
        /// <summary>
        /// Сообщения дизайнера;
        /// </summary>
        public string DesignerLoadErrorMsg
        {
            get
            {
                return designerLoadErrorMsg;
            }
            set
            {
                designerLoadErrorMsg = value;
            }
        }


        #region загрузка
        /// <summary>
        /// 构造
        /// </summary>
        public ForeNetLoader(IList<ICodeSource> pCodeSourceList, ICodeWriter pCodeWriter,
            ForeNetHostControlInfo hostInfo)
            : base()
        {
            // The writer is checked at once; a null source list fails in the List constructor
            // instead, and an empty list switches to creating a new form.
            if (pCodeWriter == null)
            {
                throw new ArgumentNullException("pCodeWriter");
            }

            codeWriter = pCodeWriter;

            codeSourceList = new List<ICodeSource>(pCodeSourceList);

            if (codeSourceList.Count == 0)
            {
                creation = true;
            }

            typeResolutionService = new TypeResolutionService(hostInfo);
            // Registered on the design surface so designers there get this instance as
            // ITypeResolutionService.
            hostInfo.DesignSurface.AddService(typeof(ITypeResolutionService), typeResolutionService);
            hostControlInfo = hostInfo;
        }


        protected override ITypeResolutionService TypeResolutionService
        {
            get
            {
                return typeResolutionService;
            }
        }


        protected override CodeDomProvider CodeDomProvider
        {
            get
            {
                // Returns no provider; Parse and Write below produce and consume the CodeDom unit.
                return null;
            }
        }


        /// <summary>
        /// 加载
        /// </summary>
        public override void BeginLoad(IDesignerLoaderHost host)
        {


            // Set before the base call, since the base load runs Parse, which must see that a load
            // is in progress.
            loading = true;

            designerLoaderHost = host;
            // The base load runs Initialize and then Parse, and then deserializes the returned
            // unit onto the design surface.
            base.BeginLoad(host);
        }

        /// <summary>
        /// 初始化本地化信息;
        /// </summary>
        protected override void Initialize()
        {

            try
            {
                // Adds a localization serializer with the PropertyAssignment model to the host's
                // serialization manager before the base initialization runs.
                CodeDomLocalizationProvider prov = new CodeDomLocalizationProvider(designerLoaderHost, CodeDomLocalizationModel.PropertyAssignment);
                IDesignerSerializationManager sm = (IDesignerSerializationManager)designerLoaderHost.GetService(typeof(IDesignerSerializationManager));
                sm.AddSerializationProvider(prov);
            }
            catch (NotImplementedException)
            {
                // Mono's provider constructor is not implemented, and no form could load; Mono's
                // serializers already write localizable properties as plain assignments.
            }

            base.Initialize();
        }

        /// <summary>
        /// 创建一个新的默认CodeDom树
        /// </summary>
        /// <returns>CodeDom compile unit</returns>
        private CodeCompileUnit CreateNew()
        {
            // Fixed names for a new form; the designer works on Form1 in Namespace1 until Write
            // renames the class to the root component's site name.
            string namespaceName = "Namespace1";
            string winFormName = "Form1";
            // Cleared so that later parses compile the sources or return the cached unit instead
            // of creating again.
            creation = false;
            
            CodeCompileUnit unit = new CodeCompileUnit();
                        
            CodeNamespace ns = new CodeNamespace(namespaceName);
            System.CodeDom.CodeNamespaceImportCollection imports = ns.Imports;
            imports.Add(new System.CodeDom.CodeNamespaceImport("System"));
            imports.Add(new System.CodeDom.CodeNamespaceImport("System.ComponentModel"));
            imports.Add(new System.CodeDom.CodeNamespaceImport("System.Windows.Forms"));
            imports.Add(new System.CodeDom.CodeNamespaceImport("Dorlalix.P5.Forms.Net;"));
            unit.Namespaces.Add(ns);

            CodeTypeDeclaration formClass = new CodeTypeDeclaration(winFormName);
            formClass.BaseTypes.Add(typeof(System.Windows.Forms.Form).FullName);
            ns.Types.Add(formClass);

            // The public constructor calls InitializeComponent, the method the designer reads and
            // rewrites.
            CodeConstructor ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public;
            ctor.Statements.Add(
                new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "InitializeComponent")));

            formClass.Members.Add(ctor);

            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "InitializeComponent";
            method.Attributes = MemberAttributes.Private;
            method.ReturnType = new CodeTypeReference(typeof(void));
            // Setting Text gives the new form a caption equal to its class name.
            CodeAssignStatement txtStatement = 
                new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Text")
                , new CodePrimitiveExpression("Form1"));
            method.Statements.Add(txtStatement);
            formClass.Members.Add(method);
            
            return unit;
         
        }

        /// <summary>
        /// Returns the name of the first class, across compile units in order, whose first base is
        /// a form: either the Fore type descriptor reports it derived from
        /// System.Windows.Forms.Form, or its CLR type is a subclass of it. Only the first base of
        /// each class is checked.
        /// </summary>
        private string GetFormName(CompilationInfo compilationInfo)
        {

            Dorlalix.Fore.Ast.Program program = compilationInfo.CompilationResult.ProgramAst;
            foreach (Dorlalix.Fore.Ast.CompileUnit cu in program.CompileUnits)
            {
                // Namespaces are visited from index 1 on, with index 0 last: with three namespaces
                // i runs 1, 2, 3 and visits 1, 2, then 0; with one namespace only 0 is visited.
                for (int i = 1; i <= cu.NamespacesList.Count; i++)
                {
                    int namespaceIndex = 0;
                    if (i == cu.NamespacesList.Count)
                    {
                        namespaceIndex = 0;
                    }
                    else
                    {
                        namespaceIndex = i;
                    }
                    foreach (ClassDecl v in cu.NamespacesList[namespaceIndex].ClassList)
                    {
                        Type formClassType = null;
                        if (v.BaseList.Count > 0)
                        {
                            if (v.BaseList[0].IsDerivedFrom(new TypeDescriptor(typeof(System.Windows.Forms.Form))))
                            {
                                // Appending an empty string turns the name into a string.
                                return v.Name + "";
                            }
                            else
                            {
                                formClassType = v.BaseList[0].ClrType;
                            }
                        }

                        if (formClassType != null && formClassType.IsSubclassOf(typeof(System.Windows.Forms.Form)))
                        {
                            return v.Name + "";
                        }
                    }
                }
            }
            // Null when no form class is found; Parse then fails on Split, and the catch passes
            // the exception on.
            return null;
        }

        /// <summary>
        /// 解析
        /// </summary>
        protected override CodeCompileUnit Parse()
        {
            try
            {
                // Mono parses again at every flush, to merge the designed form into the unit; .NET
                // parses only while loading. The unit of the load serves, so a new form has one and
                // the form class name is not set back from the code as it was.
                if (!loading && parsedUnit != null)
                {
                    return parsedUnit;
                }
                if (creation)
                {
                    return parsedUnit = CreateNew();
                }

                CodeCompileUnit unit = null;
                // The compiler gets the host's references, a copy of every source and the default
                // namespace, and stops after the semantic phase.
                CompilationInfo compilationInfo = new CompilationInfo(2);
                foreach (System.Reflection.Assembly a in this.hostControlInfo.References)
                {
                    compilationInfo.CompilationConfig.References.Add(a);
                }
                compilationInfo.CompilationConfig.ReferenceLoader =
                       new AssemblyDirectLoader();
                compilationInfo.CompilationConfig.StopPhase = "semantic";
                compilationInfo.CompilationConfig.DefaultNamespace = hostControlInfo.DefaultNamespace;
                foreach (ICodeSource codeSource in codeSourceList)
                {

                    // Every source must be a StringCodeSource or the cast throws out of Parse.
                    // Copies are passed so the compiler never holds the caller's objects.
                    StringCodeSource ss = (StringCodeSource)codeSource;
                    compilationInfo.CompilationConfig.CodeSources.Add(
                        new StringCodeSource(ss.Name, ss.Content));

                }
                ForeCompiler foreCompiler =
                    new ForeCompiler(compilationInfo);
                // The static flag is set only around Compile and cleared again in the catch below,
                // so it does not stay set after this call whether Compile returns or throws.
                CompilationInfo.isUtilCall = true;
                foreCompiler.Compile();
                CompilationInfo.isUtilCall = false;
                // On success the form class is extracted with the designer file name as the field
                // filter, turned into CodeDom, and the last dotted part of its name is stored,
                // e.g. Ns.Sub.Form1 gives Form1.
                if (compilationInfo.CompilationResult.ResultType == ResultType.Success)
                {
                    Dorlalix.Fore.Ast.CompileUnit astProcessorCompileUnit = new DefaultAstProcessor(
                        GetFormName(compilationInfo), hostControlInfo.DesignCodeSource.Name).Process(
                        compilationInfo.CompilationResult.ProgramAst);
                    unit = new CodeDomVisitor().VisitCompileUnit(astProcessorCompileUnit);
                    string[] nameArray = GetFormName(compilationInfo).Split('.');
                    hostControlInfo.FormClassName = nameArray[nameArray.Length - 1];
                }
                else if (compilationInfo.CompilationResult.ResultType == ResultType.Fail)
                {
                    // Errors in other files do not block the designer, and the form is built from
                    // the AST as on success; an error in the designer file flags a compile error
                    // and returns no unit, leaving parsedUnit unchanged.
                    bool isErrorOnDesigner = false;
                    foreach (AbstractMessage m in compilationInfo.CompilationResult.MessageBunch.Messages)
                    {
                        if (m.RelatedLocation.FileName == hostControlInfo.DesignCodeSource.Name)
                        {
                            isErrorOnDesigner = true;
                            break;
                        }
                    }
                    if (isErrorOnDesigner)
                    {
                        isCompileError = true;
                        errorCompilationResult = compilationInfo.CompilationResult;
                        return null;
                    }
                    Dorlalix.Fore.Ast.CompileUnit astProcessorCompileUnit = new DefaultAstProcessor(
                       GetFormName(compilationInfo), hostControlInfo.DesignCodeSource.Name).Process(
                       compilationInfo.CompilationResult.ProgramAst);
                    unit = new CodeDomVisitor().VisitCompileUnit(astProcessorCompileUnit);
                    string[] nameArray = GetFormName(compilationInfo).Split('.');
                    hostControlInfo.FormClassName = nameArray[nameArray.Length - 1];
                }
                // Any other result type leaves unit null; null is cached, so the next parse
                // compiles again.
                return parsedUnit = unit;
            }
            catch
            {
                // Any exception, including a missing form class or an invalid cast, goes on to the
                // designer loader, which reports it as the load's error.
                CompilationInfo.isUtilCall = false;
                throw;
            }
        }

        private void LoadDefaultDesignImports(CodeNamespaceImportCollection imports)
        {
            // Replaces whatever imports the serializer produced with a fixed list of seven,
            // clearing first so that no import appears twice.
            imports.Clear();
            imports.Add(new CodeNamespaceImport("System"));
            imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
            imports.Add(new CodeNamespaceImport("System.ComponentModel"));
            imports.Add(new CodeNamespaceImport("System.Data"));
            imports.Add(new CodeNamespaceImport("System.Drawing"));
            imports.Add(new CodeNamespaceImport("System.Text"));
            imports.Add(new CodeNamespaceImport("System.Windows.Forms"));
        }
        #endregion


        #region 写
        /// <summary>
        /// 写方法;
        /// </summary>
        protected override void Write(CodeCompileUnit unit)
        {
            // The form is taken to be the first type of the first namespace; a unit without these
            // throws here.
            LoadDefaultDesignImports(unit.Namespaces[0].Imports);
            // Mono's shared root serializer keeps the class name of the first form it wrote.
            unit.Namespaces[0].Types[0].Name = LoaderHost.RootComponent.Site.Name;
            // The scan stops at the first CodeTypeConstructor, so members after it are not
            // adjusted; that member is removed after the loop because removing it inside the
            // foreach would break the enumeration.
            CodeTypeMember constructor = null;
            foreach (CodeTypeMember mm in unit.Namespaces[0].Types[0].Members)
            {
                if (mm is CodeTypeConstructor)
                {
                    constructor = mm;
                    break;
                }
                if (mm is CodeMemberMethod)
                {
                    CodeMemberMethod m = (CodeMemberMethod)mm;
                    if (m.Name == "InitializeComponent")
                    {
                        // InitializeComponent is made private whatever access the serializer gave
                        // it.
                        m.Attributes = MemberAttributes.Private;
                    }
                    foreach (CodeStatement s in m.Statements)
                    {
                        if (s is CodeVariableDeclarationStatement)
                        {
                            CodeVariableDeclarationStatement v = (CodeVariableDeclarationStatement)s;
                            // The resources variable is retyped and given a snippet that is
                            // written as is, built from the namespace and class names: with
                            // namespace Ns and class Form1 it reads New
                            // System.Resources.ResourceManager("Ns.Form1",System.Type.GetType("Ns.Form1",True,True).Assembly),
                            // where the two True arguments make GetType throw on failure and
                            // ignore case.
                            if (v.Name == "resources")
                            {
                                v.Type = new CodeTypeReference("System.Resources.ResourceManager");
                                v.InitExpression =
                                    new CodeSnippetExpression(
                                        "New System.Resources.ResourceManager(\"" + unit.Namespaces[0].Name + "." + unit.Namespaces[0].Types[0].Name
                                        + "\",System.Type.GetType(\"" + unit.Namespaces[0].Name + "." + unit.Namespaces[0].Types[0].Name + "\",True,True).Assembly)")
                                        ;


                            }
                        }
                    }

                }
            }

            if (constructor != null)
            {
                unit.Namespaces[0].Types[0].Members.Remove(constructor);
            }

            ((StringCodeWriter)codeWriter).SavedContent = "";
            ((StringCodeWriter)codeWriter).IsModified = true;
            // The generator, given the host's default namespace, writes the unit to the writer's
            // text output, and the writer is flushed afterwards.
            ForeNetCodeGenerator generator = new ForeNetCodeGenerator(this.hostControlInfo.DefaultNamespace);
            generator.GenerateCodeFromCompileUnit(unit, codeWriter.Writer, null);
            codeWriter.Flush();

        }
        #endregion

        /// <summary>
        /// 结束
        /// </summary>
        protected override void OnEndLoad(bool successful, ICollection errors)
        {
            // Cleared first, so from here on Parse treats calls as flushes and returns the cached
            // unit.
            loading = false;
            base.OnEndLoad(successful, errors);
            // Designer errors are recorded only when no compile error was already flagged, so a
            // compile failure is not overwritten; each error becomes one line of the message.
            // Mono passes an empty collection after a good load, so the errors are counted.
            if (!isCompileError && errors != null && errors.Count > 0)
            {
               // Each error's ToString is followed by a newline, e.g. errors A and B give A,
               // newline, B, newline.
               string errStrings = ""; 
               IEnumerator errorEnumerator=errors.GetEnumerator();
               while(errorEnumerator.MoveNext())
               {
                   errStrings += errorEnumerator.Current.ToString() + Environment.NewLine;
               }
               isDesignerLoadError = true;
               designerLoadErrorMsg = errStrings;
            }
        }

    }

}
