/*
 * Bundles what the IDE hands the form designer: designer and user code sources, their writers,
 * reference assemblies, a default namespace and a design surface created with the object.
 * ForeNetHostControl reads it to load the form and hooks DesignCodeWriter.Changed, so flushed
 * designer code is copied into DesignCodeSource.Content. TypeResolutionService looks types up in
 * References. The surface, reference list and both writers are created once and cannot be
 * replaced, while the code sources, namespace, class name and error can. The FormClassName setter
 * raises an event only on an actual change, and the Error setter on every assignment.
 */
using System.Collections.Generic;
using System.Reflection;
using Dorlalix.Fore;
using Dorlalix.P5.Forms.Core.Util;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Описание хоста, которое передает IDE: код формы, сборки, пространство имен и
    /// поверхность дизайнера
    /// </summary>
    public class ForeNetHostControlInfo
    {
        /// <summary>
        /// Made together with the info, so each ForeNetHostControl built from this info registers
        /// its services on, and loads into, this same surface.
        /// </summary>
        private readonly ForeNetDesignSurface designSurface = new ForeNetDesignSurface();
        /// <summary>
        /// The list itself is handed out, so callers add assemblies to it; TypeResolutionService
        /// searches them in list order before the runtime lookup.
        /// </summary>
        private readonly List<Assembly> references = new List<Assembly>();
        private readonly StringCodeWriter designCodeWriter = new StringCodeWriter();
        private readonly StringCodeWriter userCodeWriter = new StringCodeWriter();
        private string defaultNamespace;
        /// <summary>
        /// Null until the IDE sets it; ForeNetHostControl treats null or empty content as a new
        /// form and then passes the loader no code sources.
        /// </summary>
        private StringCodeSource designCodeSource;
        private StringCodeSource userCodeSource;
        private string formClassName;
        private ErrorMessage error;

        /// <summary>
        /// Переименование формы
        /// </summary>
        public event FormNameChangedEventHandler FormNameChanged;

        /// <summary>
        /// Ошибка, найденная после загрузки
        /// </summary>
        public event ErrorMessageEventHandler ErrorOccurred;

        /// <summary>поверхность дизайнера</summary>
        public ForeNetDesignSurface DesignSurface
        {
            get { return designSurface; }
        }

        /// <summary>сборки, по которым разрешаются типы</summary>
        public List<Assembly> References
        {
            get { return references; }
        }

        /// <summary>пространство имен по умолчанию</summary>
        public string DefaultNamespace
        {
            get { return defaultNamespace; }
            set { defaultNamespace = value; }
        }

        /// <summary>код дизайнера</summary>
        public StringCodeSource DesignCodeSource
        {
            get { return designCodeSource; }
            set { designCodeSource = value; }
        }

        /// <summary>пользовательский код</summary>
        public StringCodeSource UserCodeSource
        {
            get { return userCodeSource; }
            set { userCodeSource = value; }
        }

        /// <summary>запись кода дизайнера</summary>
        public StringCodeWriter DesignCodeWriter
        {
            get { return designCodeWriter; }
        }

        /// <summary>запись пользовательского кода</summary>
        public StringCodeWriter UserCodeWriter
        {
            get { return userCodeWriter; }
        }

        /// <summary>имя класса формы; изменение вызывает FormNameChanged</summary>
        public string FormClassName
        {
            get { return formClassName; }
            set
            {
                // The old value is kept before the store so handlers receive both names.
                string oldName = formClassName;
                formClassName = value;
                // No event fires when the name is unchanged or nobody subscribes. The comparison
                // is ordinal, so "Form1" over "Form1" is silent, but "form1" over "Form1" fires.
                if (oldName != value && FormNameChanged != null)
                    FormNameChanged(this, new FormNameChangedEventArgs(oldName, value));
            }
        }

        /// <summary>последняя ошибка; установка вызывает ErrorOccurred</summary>
        public ErrorMessage Error
        {
            get { return error; }
            set
            {
                // Stored before raising the event so handlers reading Error see the new value; the
                // event fires on every set, including null or the same object again.
                error = value;
                if (ErrorOccurred != null)
                    ErrorOccurred(this, new ErrorMessageEventArgs(value));
            }
        }
    }
}
