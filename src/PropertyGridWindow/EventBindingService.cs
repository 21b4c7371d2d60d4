/*
 * Supplies the forms designer with event properties and handler method names by reading the host's
 * user and designer code sources. The property grid gets one cached EventPropertyDescriptor per
 * event from GetEventProperties, and its converter lists candidates from GetCompatibleMethods.
 * That call saves the host, compiles to the semantic phase, and collects form-class methods whose
 * parameter types match the event delegate's Invoke. Setting a value stores the method name in the
 * site's IDictionaryService inside a designer transaction, and ShowCode finds or inserts the
 * handler in user code and moves the writer's cursor into its body. The ast field is shared state:
 * GetMethods and SearchEventHandler both replace it, and LocationLastMethod reads whichever tree
 * was stored last.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Dorlalix.Fore;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.SyntaxAnalysis;
using Dorlalix.P5.Forms.Core.Host;
using Dorlalix.P5.Forms.Core.Util;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    public class EventBindingService : IEventBindingService
    {
        /// <summary>
        /// Cache of event property descriptors keyed by the string from GetEventDescriptorHashCode,
        /// created lazily by both GetEventProperties and GetEventProperty, so an equal event always
        /// gets back the same descriptor instance.
        /// </summary>
        private Hashtable _eventProperties;
        private IServiceProvider _provider;
        private ForeNetHostControlInfo hostControlInfo;
        /// <summary>
        /// Latest program tree from a compile or parse; while it is non-null, the user code source
        /// object is rebuilt from its content before the next analysis.
        /// </summary>
        private Program ast;
        private ForeNetHostControl hostControl;

        /// <summary>
        /// Свойство возвращает описание используемого хоста
        /// </summary>
        /// <value>Описание используемого хоста</value>
        public ForeNetHostControlInfo HostControlInfo
        {
            get
            {
                return hostControlInfo;
            }
            set
            {
                hostControlInfo = value;
            }
        }

        /// <summary>
        /// Конструктор, для получения описания используемого хоста
        /// </summary>
        /// <param name="info">Описание используемого хоста</param>
        /// <param name="hostControl">Используемый хост</param>
        public EventBindingService(ForeNetHostControlInfo info, ForeNetHostControl hostControl)
        {
            HostControlInfo = info;
            this.hostControl = hostControl;
            // The design surface serves as the provider for GetService and for the
            // IReferenceService lookup in EventPropertyDescriptor.
            _provider = info.DesignSurface;
        }

        /// <summary>
        /// The key joins the event name, the event type's hash and each attribute's hash as
        /// invariant decimal text in order; for example, Click with a type hash of 4660 starts as
        /// "Click4660", followed by the attribute hashes.
        /// </summary>
        private string GetEventDescriptorHashCode(EventDescriptor eventDesc)
        {
            StringBuilder sb = new StringBuilder(eventDesc.Name);
            sb.Append(
                    eventDesc.EventType.GetHashCode().ToString(CultureInfo.InvariantCulture)
                );
            foreach (Attribute at in eventDesc.Attributes)
            {
                sb.Append(
                        at.GetHashCode().ToString(CultureInfo.InvariantCulture)
                    );
            }
            return sb.ToString();
        }

        /// <summary>
        /// Yields null rather than throwing when no provider was set.
        /// </summary>
        protected object GetService(Type serviceType)
        {
            if (_provider != null)
            {
                return _provider.GetService(serviceType);
            }
            return null;
        }

        /// <summary>
        /// True only when the handler type is generic and one of its type arguments is itself
        /// generic, so EventHandler&lt;List&lt;int&gt;&gt; counts but
        /// EventHandler&lt;MouseEventArgs&gt; does not; an event the component type doesn't declare
        /// by that name gives false.
        /// </summary>
        private bool HasGenericArgument(EventDescriptor ed)
        {
            if (ed != null && ed.ComponentType != null)
            {
                System.Reflection.EventInfo ei = ed.ComponentType.GetEvent(ed.Name);
                if (ei == null || !ei.EventHandlerType.IsGenericType)
                {
                    return false;
                }
                Type[] types = ei.EventHandlerType.GetGenericArguments();
                if (types != null && types.Length > 0)
                {
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (types[i].IsGenericType)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // IEventBindingService

        string IEventBindingService.CreateUniqueMethodName(IComponent component, EventDescriptor e)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // Формирует пользовательские методы непосредственно форме и контролам:
            // вида: Название_Контрола_Событие(Параметры)
            return String.Format("{0}_{1}", component.Site.Name, e.DisplayName);
        }

        /// <summary>
        /// Saves the host so the sources reflect the designer, then compiles the user and designer
        /// code with the host's references up to the Semantic phase. It returns an empty array when
        /// any error lies in the designer file or when anything throws. Errors only in user code
        /// still let the tree be scanned.
        /// </summary>
        private ICollection GetMethods(EventDescriptor e)
        {
            try
            {
                hostControl.SaveHost();
                CompilationInfo info = new CompilationInfo(2);
                foreach (Assembly a in hostControlInfo.References)
                {
                    info.CompilationConfig.References.Add(a);
                }
                info.CompilationConfig.ReferenceLoader = new Dorlalix.Fore.Util.AssemblyDirectLoader();
                info.CompilationConfig.StopPhase = "Semantic";
                info.CompilationConfig.DefaultNamespace = HostControlInfo.DefaultNamespace;
                ArrayList result = new ArrayList();

                // При известном AST (файл не менялся при сохранении) пользовательский код не компилируется (это сделано для оптимизации)
                // Поэтому необходимо менять исходный код для использования семантического анализатора
                if (ast != null)
                {
                    StringCodeSource sc = HostControlInfo.UserCodeSource;
                    HostControlInfo.UserCodeSource = new StringCodeSource(sc.Name, sc.Content);
                }
                // Unlike the user source, the design source is recreated on every call, whether or
                // not a tree is already known.
                StringCodeSource d = HostControlInfo.DesignCodeSource;
                HostControlInfo.DesignCodeSource = new StringCodeSource(d.Name, d.Content);

                info.CompilationConfig.CodeSources.Add(HostControlInfo.UserCodeSource);
                info.CompilationConfig.CodeSources.Add(HostControlInfo.DesignCodeSource);

                ForeCompiler fc = new ForeCompiler(info);
                // The flag is static, and it is set around the compile only; the catch below
                // resets it too, so an exception in Compile does not leave it set.
                CompilationInfo.isUtilCall = true;
                fc.Compile();                
                CompilationInfo.isUtilCall = false;
                // On errors in the designer file, the compile result becomes the host's Error and
                // no candidates are offered; errors located elsewhere fall through to the scan
                // below.
                if (info.CompilationResult.ResultType == ResultType.Error)
                {
                    bool errorIsDesignFile = false;
                    foreach (AbstractMessage error in info.CompilationResult.MessageBunch.Messages)
                    {
                        if (error.RelatedLocation.FileName == hostControlInfo.DesignCodeSource.Name)
                        {
                            errorIsDesignFile = true;
                            break;
                        }
                    }
                    if (errorIsDesignFile)
                    {
                        HostControlInfo.Error = new ErrorMessage(info.CompilationResult, string.Empty, false, false);
                        return new string[0];
                    }
                }
                // Replaces the shared tree; should the result carry no tree, the loop below throws
                // and the catch returns an empty array.
                ast = info.CompilationResult.ProgramAst;
                foreach (CompileUnit cu in ast.CompileUnits)
                {
                    foreach (NamespacesDecl nd in cu.NamespacesList)
                    {
                        foreach (ClassDecl cl in nd.ClassList)
                        {
                            // The class is matched by the last segment of its qualified name, so
                            // Ns.Form1 matches a FormClassName of Form1.
                            if (cl.Name.Names[cl.Name.Names.Count - 1] == HostControlInfo.FormClassName)
                            {
                                foreach (MethodDecl md in cl.MethodList)
                                {
                                    // The delegate's Invoke gives the handler signature;
                                    // EventHandler yields (object sender, EventArgs e), so only
                                    // two-parameter methods are compared further.
                                    MethodInfo method = e.EventType.GetMethod("Invoke");
                                    ParameterInfo[] par = method.GetParameters();

                                    if (md.Parameters.Count == par.Length)
                                    {
                                        bool eq = true;
                                        for (int i = 0; i < md.Parameters.Count; i++)
                                        {
                                            // Each parameter's resolved type must equal the
                                            // descriptor of the delegate parameter at the same
                                            // position; parameter names are not compared.
                                            if (md.Parameters[i].Type != TypeDescriptorManager.GetTypeDescriptor(method.GetParameters()[i].ParameterType))
                                            {
                                                eq = false;
                                                break;
                                            }
                                        }
                                        if (eq)
                                        {
                                            result.Add(md.Name.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return result.ToArray();
            }
            catch
            {
                CompilationInfo.isUtilCall = false;
                return new string[0];
            }
        }

        ICollection IEventBindingService.GetCompatibleMethods(EventDescriptor e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            PropertyGridWindow propertyGridWindow = (PropertyGridWindow)HostControlInfo.DesignSurface.GetService(typeof(PropertyGridWindow));
            object o = propertyGridWindow.PropertyGrid.SelectedObject;

            // Candidates depend only on the event's delegate signature, not on the selected
            // component.
            return GetMethods(e);
        }

        EventDescriptor IEventBindingService.GetEvent(PropertyDescriptor property)
        {
            if (property is EventPropertyDescriptor)
            {
                // Any property not created by this service maps to null.
                return ((EventPropertyDescriptor)property).Event;
            }
            return null;
        }

        /// <summary>
        /// Events with a nested generic argument in their handler type are left out; the rest keep
        /// their input order and reuse cached descriptors.
        /// </summary>
        PropertyDescriptorCollection IEventBindingService.GetEventProperties(EventDescriptorCollection events)
        {
            if (events == null)
            {
                throw new ArgumentNullException("events");
            }
            System.Collections.Generic.List<PropertyDescriptor> descriptors = new System.Collections.Generic.List<PropertyDescriptor>(events.Count);
            if (_eventProperties == null)
            {
                _eventProperties = new Hashtable();
            }
            for (int i = 0; i < events.Count; i++)
            {
                if (HasGenericArgument(events[i]))
                {
                    continue;
                }
                object hash = GetEventDescriptorHashCode(events[i]);
                PropertyDescriptor pd = (PropertyDescriptor)_eventProperties[hash];
                if (pd == null)
                {
                    pd = new EventPropertyDescriptor(events[i], this);
                    _eventProperties[hash] = pd;
                }
                descriptors.Add(pd);
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        /// <summary>
        /// Shares the cache with GetEventProperties but applies no generic-argument filter, so it
        /// can return a descriptor for an event that GetEventProperties skips.
        /// </summary>
        PropertyDescriptor IEventBindingService.GetEventProperty(EventDescriptor e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (_eventProperties == null)
            {
                _eventProperties = new Hashtable();
            }
            object hash = GetEventDescriptorHashCode(e);
            PropertyDescriptor pd = (PropertyDescriptor)_eventProperties[hash];
            if (pd == null)
            {
                pd = new EventPropertyDescriptor(e, this);
                _eventProperties[hash] = pd;
            }
            return pd;
        }

        bool IEventBindingService.ShowCode()
        {
            return false;
        }

        bool IEventBindingService.ShowCode(int lineNumber)
        {
            return false;
        }

        /// <summary>
        /// Returns false when the event has no bound name. Otherwise it takes the handler wired for
        /// the event in the designer code, or else the bound name, and searches user code for it. A
        /// missing method gets a stub; a method found under the wired name is renamed to the bound
        /// name.
        /// </summary>
        bool IEventBindingService.ShowCode(IComponent component, EventDescriptor e)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            string methodName = (string)((IEventBindingService)this).GetEventProperty(e).GetValue(component);

            if (methodName == null)
                return false;

            string designContent = HostControlInfo.DesignCodeSource.Content;
            // The descriptor was built from the event descriptor, so this is the event's name,
            // such as Click.
            string eventName = ((IEventBindingService)this).GetEventProperty(e).Name;
            string component_Site_Name = string.Empty;
            // The form's own events are wired as Self.Click and a control's as Self.button1.Click,
            // with the dot escaped for the regex.
            if (component is Form)
            {
                component_Site_Name = "";
            }
            else
            {
                component_Site_Name = component.Site.Name + "\\.";
            }
            // Finds the handler wired in designer code, for example Self.button1.Click += New
            // ...(Self.OnClick), and takes the name inside Self.(...). The += after the event name
            // keeps a longer event such as ResizeEnd from matching Resize. The greedy .* reaches
            // to the last parenthesis on the line.
            Regex reg = new Regex("Self\\." + component_Site_Name + eventName + "\\s*\\+=.*\\(Self\\.(?<eventHandler>.*)\\)");
            Match eventString = reg.Match(designContent);
            string eventHandler = string.Empty;
            if (eventString.Success)
            {
                eventHandler = eventString.Groups["eventHandler"].Value;
            }

            // A default FileRange is the not-found value compared against below.
            FileRange method_range = new FileRange();
            if (string.IsNullOrEmpty(eventHandler))
            {
                // The bound name is searched only when the designer code shows no wiring for this
                // event.
                method_range = SearchEventHandler(methodName, e);
            }
            else
            {
                method_range = SearchEventHandler(eventHandler, e);
            }
            StringCodeSource sc = HostControlInfo.UserCodeSource;
            string c = sc.Content;
            int cursor_position = 0;
            // An empty range means no matching method exists, so a stub goes in just before the
            // first End Class after the form class's last method, or after the form class's start
            // when it has none. Code without End Class makes IndexOf return -1 and Substring throw.
            if (method_range.Equals(new FileRange()))
            {
                // LocationLastMethod reads the tree that SearchEventHandler just parsed, so the
                // search must run before this line.
                int endClass = c.IndexOf("End Class", StartOffset(c, LocationLastMethod()), StringComparison.OrdinalIgnoreCase);
                string c_temp = c.Substring(0, endClass);
                // A leftPosition of 0 adds no spaces beyond the stub's own tabs.
                string methodCreate = CreateEventHandler(methodName, e, 0);
                c_temp += methodCreate;
                c_temp += "\t" + c.Substring(endClass);
                // Offset 9 counts from the start of Begin past the word, newline and three tabs.
                // That lands on the empty body line of the stub. Begin is matched as a whole word,
                // so a method name that holds it, such as Form1_ResizeBegin, is passed over.
                cursor_position = endClass + Regex.Match(methodCreate, "\\bBegin\\b", RegexOptions.IgnoreCase).Index + 9;
                // Both the writer's saved content and the source content get the new text, so the
                // next parse sees the stub.
                HostControlInfo.UserCodeWriter.SavedContent = c_temp;
                HostControlInfo.UserCodeSource.Content = c_temp;
            }
            else
            {
                // The found method's start: its header is renamed and the cursor set from there.
                int methodStart = StartOffset(c, method_range);
                if (!string.IsNullOrEmpty(eventHandler))
                {
                    // Renames the wired handler's declaration to the bound name: the first whole
                    // word after the method's start that is the handler's name, however the
                    // header is laid out.
                    Match declared = new Regex("\\b" + Regex.Escape(eventHandler) + "\\b").Match(c, methodStart);
                    c = c.Substring(0, declared.Index) + methodName + c.Substring(declared.Index + declared.Length);
                }
                //Поиск конца метода для того, чтобы установить курсор в нужное место
                string c_buff = c.Substring(methodStart);
                cursor_position = methodStart + Regex.Match(c_buff, "\\bBegin\\b", RegexOptions.IgnoreCase).Index + 9;
                HostControlInfo.UserCodeWriter.SavedContent = c; 
                HostControlInfo.UserCodeSource.Content = c;                
            }

            // The cursor is set before Flush, and true is returned even when nothing matched,
            // since a stub was then written.
            HostControlInfo.UserCodeWriter.CursorPosition = cursor_position;
            HostControlInfo.UserCodeWriter.Flush();

            return true;
        }

        /// <summary>
        /// Builds a stub: a blank line, a Private Sub header ending in a semicolon, Begin, a body
        /// line of three tabs, End Sub; and a blank line, each prefixed with leftPosition spaces.
        /// Parameters are listed from Invoke with full type names, so EventHandler gives "( sender
        /// : System.Object; e : System.EventArgs )". With no parameters, the header has no
        /// parentheses.
        /// </summary>
        private string CreateEventHandler(string methodName, EventDescriptor e, int leftPosition)
        {
            string text = "";
            for (int i = 0; i < leftPosition; i++)
                text += " "; 
            StringBuilder sb = new StringBuilder();
            MethodInfo method = e.EventType.GetMethod("Invoke");
            string arg_list = "";
            ParameterInfo[] pi = method.GetParameters();
            bool firstItem = true;
            foreach (ParameterInfo p in pi)
            {
                if (firstItem)
                {
                    firstItem = false;
                }
                else
                {
                    arg_list += "; ";
                }
                arg_list += p.Name + " : " + p.ParameterType.ToString();
            }
            if (pi.Length > 0)
            {
                arg_list = "( " + arg_list + " )";
            }
            sb.Append(text + "\n");
            sb.Append(text + "\t\tPrivate Sub " + methodName + arg_list + ";\n");
            sb.Append(text + "\t\tBegin\n");
            sb.Append(text + "\t\t\t\n");            
            sb.Append(text + "\t\tEnd Sub;\n");
            sb.Append(text + "\n");
            return sb.ToString();
        }

        /// <summary>
        /// Reparses the user code and returns the location of a form method with the given name
        /// whose parameter types match the delegate's by position. An empty range means none was
        /// found.
        /// </summary>
        private FileRange SearchEventHandler(string methodName, EventDescriptor e)
        {
            // Unlike GetMethods, this only parses the user code, so the match is syntactic, and
            // the resulting tree replaces the shared one.
            hostControl.SaveHost();
            FileRange result = new FileRange();
            bool canCompile = false;
            if (ast != null)
            {
                StringCodeSource sc = HostControlInfo.UserCodeSource;
                HostControlInfo.UserCodeSource = new StringCodeSource(sc.Name, sc.Content);
            }
            Parser p = new Parser(HostControlInfo.UserCodeSource, 2);
            ast = p.Parse();
            foreach (CompileUnit cu in ast.CompileUnits)
            {
                foreach (NamespacesDecl nd in cu.NamespacesList)
                {
                    foreach (ClassDecl cl in nd.ClassList)
                    {
                        // Here the class's whole name text must equal FormClassName.
                        if (cl.Name.ToString() == HostControlInfo.FormClassName)
                        {
                            foreach (MethodDecl md in cl.MethodList)
                            {
                                // Names are compared with string equality, which is ordinal and
                                // case-sensitive.
                                if (md.Name.Text == methodName)
                                {
                                    // A stub written as sender : System.Object matches here,
                                    // because its last segment Object equals the delegate
                                    // parameter type's Name.
                                    MethodInfo method = e.EventType.GetMethod("Invoke");
                                    ParameterInfo[] pi = method.GetParameters();
                                    if (md.Parameters.Count == pi.Length)
                                    {
                                        canCompile = true;
                                        for (int i = 0; i < md.Parameters.Count; i++)
                                        {
                                            // Matching is by the last part of the parameter's type as
                                            // written, not its name, so every method that GetMethods
                                            // lists by type is found.
                                            if (md.Parameters[i].TypeName.Name.Names[md.Parameters[i].TypeName.Name.Names.Count - 1]
                                                != method.GetParameters()[i].ParameterType.Name)
                                            {
                                                canCompile = false;
                                                break;
                                            }
                                        }
                                        if (canCompile)
                                        {
                                            // The first matching method in tree order wins.
                                            result = md.Location;
                                            return result;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Needs a tree from a prior parse. It falls back to the class's own location when the form
        /// class has no methods, and to the whole program's location when no form class is found.
        /// </summary>
        private FileRange LocationLastMethod()
        {
            foreach (CompileUnit cu in ast.CompileUnits)
            {
                foreach (NamespacesDecl nd in cu.NamespacesList)
                {
                    foreach (ClassDecl cl in nd.ClassList)
                    {
                        if (cl.Name.ToString() == HostControlInfo.FormClassName)
                        {
                            if (cl.MethodList.Count > 0)
                            {
                                return cl.MethodList[cl.MethodList.Count - 1].Location;
                            }
                            return cl.Location;
                        }
                    }
                }
            }
            return ast.Location;
        }

        /// <summary>
        /// Offset in text of the range's start; lines and columns count from 1.
        /// </summary>
        private static int StartOffset(string text, FileRange range)
        {
            int offset = 0;
            for (int line = 1; line < range.StartLine; line++)
            {
                offset = text.IndexOf('\n', offset) + 1;
            }
            return offset + range.StartColumn - 1;
        }

        internal void ValidateMethodName(string methodName)
        {
        }

        internal void UseMethod(IComponent component, EventDescriptor eventDescriptor, string methodName)
        {
        }

        internal void FreeMethod(IComponent component, EventDescriptor eventDescriptor, string methodName)
        {
        }

        /// <summary>
        /// Presents an event as a string property whose value is the bound handler name, kept per
        /// component in the site's IDictionaryService under a ReferenceEventClosure key.
        /// </summary>
        private class EventPropertyDescriptor : PropertyDescriptor
        {
            private TypeConverter _converter;
            private EventDescriptor _eventDesc;
            private EventBindingService _eventSvc;

            internal EventPropertyDescriptor(EventDescriptor eventDesc, EventBindingService eventSvc)
                : base(eventDesc, null)
            {
                _eventDesc = eventDesc;
                _eventSvc = eventSvc;
            }

            /// <summary>
            /// A value can be reset, and is serialized, only while a handler name is bound.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return (GetValue(component) != null);
            }

            /// <summary>
            /// The site comes from the component itself, or else from the component that
            /// IReferenceService resolves for the object. It returns null when there is no site or
            /// no dictionary service.
            /// </summary>
            public override object GetValue(object component)
            {
                if (component == null)
                {
                    throw new ArgumentNullException("component");
                }
                ISite site = null;
                if (component is IComponent)
                {
                    site = ((IComponent)component).Site;
                }

                if (site == null)
                {
                    IReferenceService refService = _eventSvc._provider.GetService(typeof(IReferenceService)) as IReferenceService;
                    if (refService != null)
                    {
                        IComponent c = refService.GetComponent(component);
                        if (c != null)
                        {
                            site = c.Site;
                        }
                    }
                }

                if (site == null)
                {
                    return null;
                }
                IDictionaryService ds = (IDictionaryService)site.GetService(typeof(IDictionaryService));
                if (ds == null)
                {
                    return null;
                }
                // A fresh closure key still finds the stored entry, because closures compare by
                // the referenced object and the descriptor.
                return (string)ds.GetValue(new ReferenceEventClosure(component, this));
            }

            public override void ResetValue(object component)
            {
                SetValue(component, null);
            }

            /// <summary>
            /// An empty string counts as null, which unbinds the handler. It throws when the
            /// property is read-only, the value isn't a string, or there is no site or dictionary
            /// service.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                if (IsReadOnly)
                {
                    InvalidOperationException exception =
                        new InvalidOperationException("EventBindingServiceEventReadOnly");
                    exception.HelpLink = "EventBindingServiceEventReadOnly";
                    throw exception;
                }
                if ((value != null) && !(value is string))
                {
                    ArgumentException exception = new ArgumentException("EventBindingServiceBadArgType");
                    exception.HelpLink = "EventBindingServiceBadArgType";
                    throw exception;
                }
                string methodName = (string)value;
                if (methodName != null && methodName.Length == 0)
                {
                    methodName = null;
                }
                ISite site = null;
                if (component is IComponent)
                {
                    site = ((IComponent)component).Site;
                }

                if (site == null)
                {
                    IReferenceService refService = _eventSvc._provider.GetService(typeof(IReferenceService)) as IReferenceService;
                    if (refService != null)
                    {
                        IComponent c = refService.GetComponent(component);
                        if (c != null)
                        {
                            site = c.Site;
                        }
                    }
                }

                if (site == null)
                {
                    InvalidOperationException exception = new InvalidOperationException("EventBindingServiceNoSite");
                    exception.HelpLink = "EventBindingServiceNoSite";
                    throw exception;
                }
                IDictionaryService service =
                    site.GetService(typeof(IDictionaryService)) as IDictionaryService;
                if (service == null)
                {
                    InvalidOperationException exception = new InvalidOperationException("EventBindingServiceMissingService");
                    exception.HelpLink = "EventBindingServiceMissingService";
                    throw exception;
                }
                ReferenceEventClosure closure = new ReferenceEventClosure(component, this);
                string oldMethodName = (string)service.GetValue(closure);
                // No work is done when the old and new names are the same reference, both null
                // included, or are ordinally equal.
                if (object.ReferenceEquals(oldMethodName, methodName) ||
                    ((oldMethodName != null) && (methodName != null) && ((methodName == null) || (0 == string.CompareOrdinal(oldMethodName, methodName)))))
                {
                    return;
                }
           
                if (methodName != null)
                {
                    _eventSvc.ValidateMethodName(methodName);
                }
             
                // The transaction exists only when a designer host is present; it is committed
                // after every notification, and the finally disposes it, which cancels it when the
                // commit was not reached.
                IDesignerHost host = site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                DesignerTransaction transaction = null;
                if (host != null)
                {
                    transaction = host.CreateTransaction("EventBindingServiceSetValue");
                }
                try
                {
                    IComponentChangeService changeService = site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                    if (changeService != null)
                    {
                        try
                        {
                            // Changing is raised for this descriptor and for the event; a canceled
                            // checkout returns quietly, and any other checkout failure is
                            // rethrown.
                            changeService.OnComponentChanging(component, this);
                            changeService.OnComponentChanging(component, Event);
                        }
                        catch (CheckoutException exception)
                        {
                            if (exception != CheckoutException.Canceled)
                            {
                                throw;
                            }
                            return;
                        }
                    }
                    if (methodName != null)
                    {
                        _eventSvc.UseMethod((IComponent)component, _eventDesc, methodName);
                    }
                    if (oldMethodName != null)
                    {
                        _eventSvc.FreeMethod((IComponent)component, _eventDesc, oldMethodName);
                    }
                    // A stored null marks the event as unbound.
                    service.SetValue(closure, methodName);
                    if (changeService != null)
                    {
                        // Changed mirrors both Changing calls, and only the property notification
                        // carries the old and new names.
                        changeService.OnComponentChanged(component, Event, null, null);
                        changeService.OnComponentChanged(component, this, oldMethodName, methodName);
                    }
                    OnValueChanged(component, EventArgs.Empty);
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
                finally
                {
                    if (transaction != null)
                    {
                        ((IDisposable)transaction).Dispose();
                    }
                }
            }

            public override bool ShouldSerializeValue(object component)
            {
                return CanResetValue(component);
            }

            public override Type ComponentType
            {
                get
                {
                    return _eventDesc.ComponentType;
                }
            }

            public override TypeConverter Converter
            {
                get
                {
                    if (_converter == null)
                    {
                        _converter = new EventConverter(_eventDesc);
                    }
                    return _converter;
                }
            }

            internal EventDescriptor Event
            {
                get
                {
                    return _eventDesc;
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    // An event without a ReadOnlyAttribute yields the attribute's default from the
                    // collection, which does not equal Yes, so it stays writable.
                    return this.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.Yes);
                }
            }

            public override Type PropertyType
            {
                get
                {
                    // The property type is the delegate type, although the values handled are
                    // method-name strings.
                    return _eventDesc.EventType;
                }
            }

            /// <summary>
            /// Maps between strings and handler names, turning an empty string into null and null
            /// into an empty string. It offers GetCompatibleMethods results as a non-exclusive
            /// list, so a new name can still be typed.
            /// </summary>
            private class EventConverter : TypeConverter
            {
                private EventDescriptor _evt;

                internal EventConverter(EventDescriptor evt)
                {
                    _evt = evt;
                }

                public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
                {
                    if (sourceType == typeof(string))
                    {
                        return true;
                    }
                    return base.CanConvertFrom(context, sourceType);
                }

                public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
                {
                    if (destinationType == typeof(string))
                    {
                        return true;
                    }
                    return base.CanConvertTo(context, destinationType);
                }

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                {
                    if (value != null)
                    {
                        if (!(value is string))
                        {
                            return base.ConvertFrom(context, culture, value);
                        }
                        if (((string)value).Length == 0)
                        {
                            return null;
                        }
                    }
                    return value;
                }

                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
                {
                    if (destinationType != typeof(string))
                    {
                        return base.ConvertTo(context, culture, value, destinationType);
                    }
                    if (value != null)
                    {
                        return value;
                    }
                    return string.Empty;
                }

                public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
                {
                    // Stays null when there is no context or no binding service, and that null
                    // goes to the standard-values collection.
                    string[] methodNames = null;
                    if (context != null)
                    {
                        IEventBindingService eis = (IEventBindingService)context.GetService(typeof(IEventBindingService));
                        if (eis != null)
                        {
                            ICollection methCol = eis.GetCompatibleMethods(_evt);
                            methodNames = new string[methCol.Count];
                            int i = 0;
                            foreach (string s in methCol)
                            {
                                methodNames[i++] = s;
                            }
                        }
                    }
                    return new TypeConverter.StandardValuesCollection(methodNames);
                }

                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
                {
                    return false;
                }

                public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    return true;
                }
            }

            /// <summary>
            /// Dictionary key pairing a component object with an event property descriptor.
            /// </summary>
            private class ReferenceEventClosure
            {
                private EventBindingService.EventPropertyDescriptor propertyDescriptor;
                private object reference;

                /// <summary>
                /// Constructor, registers this closure as a function of prop on the given object.
                /// Object can either be the instance or its parent.
                /// </summary>
                public ReferenceEventClosure(object reference, EventBindingService.EventPropertyDescriptor prop)
                {
                    this.reference = reference;
                    propertyDescriptor = prop;
                }

                /// <summary>
                /// Indicates whether the given object is same closure instance.
                /// </summary>
                public override bool Equals(object otherClosure)
                {
                    if (otherClosure is ReferenceEventClosure)
                    {
                        ReferenceEventClosure otherRequest = (ReferenceEventClosure)otherClosure;
                        // The object is compared by identity, and the descriptors with Equals.
                        if (otherRequest.reference == reference)
                            return otherRequest.propertyDescriptor.Equals(propertyDescriptor);
                    }
                    return false;
                }

                /// <summary>
                /// Override default implementation.
                /// </summary>
                public override int GetHashCode()
                {
                    // Hash is the product of the object's and the descriptor's hashes, so equal
                    // closures hash alike.
                    return reference.GetHashCode() * propertyDescriptor.GetHashCode();
                }
            }
        }
    }
}
