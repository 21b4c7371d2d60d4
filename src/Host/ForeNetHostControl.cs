using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Dorlalix.Fore;
using Dorlalix.P5.Forms.Core.Loader;
using Dorlalix.P5.Forms.Core.Services;
using Dorlalix.P5.Forms.Core.Util;
using Dorlalix.P5.Forms.Core.PropertyGridWindow;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Элемент дизайнера формы, который встраивает IDE: загружает форму из кода на поверхность
    /// дизайнера и держит окно свойств в согласии с ней
    /// </summary>
    public class ForeNetHostControl : UserControl
    {
        private readonly ForeNetHostControlInfo hostControlInfo;
        private readonly Dorlalix.P5.Forms.Core.PropertyGridWindow.PropertyGridWindow propertyGridWindow;
        private readonly ForeNetLoader loader;
        private readonly IDesignerHost host;

        /// <summary>
        /// Конструктор: регистрирует сервисы, загружает форму и показывает поверхность
        /// </summary>
        /// <param name="info">описание хоста</param>
        /// <param name="propertyGridWindow">окно свойств</param>
        /// <exception cref="CompileErrorException">ошибка компиляции в коде дизайнера</exception>
        /// <exception cref="DesignerLoadException">дизайнер не построен</exception>
        public ForeNetHostControl(ForeNetHostControlInfo info,
            Dorlalix.P5.Forms.Core.PropertyGridWindow.PropertyGridWindow propertyGridWindow)
        {
            hostControlInfo = info;
            this.propertyGridWindow = propertyGridWindow;

            ForeNetDesignSurface surface = info.DesignSurface;
            surface.AddService(typeof(ForeNetHostControlInfo), info);
            surface.AddService(typeof(Dorlalix.P5.Forms.Core.PropertyGridWindow.PropertyGridWindow), propertyGridWindow);
            surface.AddService(typeof(IEventBindingService), new Dorlalix.P5.Forms.Core.PropertyGridWindow.EventBindingService(info, this));
            // Built on first request only: under Mono the option service can't be constructed, and
            // only .NET's designers ask for DesignerOptionService.
            surface.AddService(typeof(DesignerOptionService),
                new ServiceCreatorCallback(delegate { return new ForeNetDesignerOptionService(); }));

            // An empty designer code is a new form: the loader then builds a blank one.
            List<ICodeSource> sources = new List<ICodeSource>();
            if (info.DesignCodeSource != null && !string.IsNullOrEmpty(info.DesignCodeSource.Content))
            {
                sources.Add(info.UserCodeSource);
                sources.Add(info.DesignCodeSource);
            }
            info.DesignCodeWriter.Changed += delegate(object sender, ChangedCodeSourceEventArgs e)
            {
                info.DesignCodeSource.Content = e.Content;
            };
            loader = new ForeNetLoader(sources, info.DesignCodeWriter, info);
            surface.BeginLoad(loader);

            if (loader.IsCompileError)
                throw new CompileErrorException(loader.ErrorCompilationResult);
            if (loader.IsDesignerLoadError)
                throw new DesignerLoadException(loader.DesignerLoadErrorMsg);

            Control view = (Control)surface.View;
            view.Dock = DockStyle.Fill;
            Controls.Add(view);

            host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
            selection.SelectionChanged += delegate
            {
                ICollection selected = selection.GetSelectedComponents();
                object[] objects = new object[selected.Count];
                selected.CopyTo(objects, 0);
                propertyGridWindow.UpdateSelectedObjectIfActive(objects);
            };
            IComponentChangeService changes = (IComponentChangeService)host.GetService(typeof(IComponentChangeService));
            changes.ComponentAdded += delegate { UpdateSelectable(); };
            changes.ComponentRemoved += delegate { UpdateSelectable(); };
            changes.ComponentRename += delegate { UpdateSelectable(); };

            // .NET's designer host gives every component a "(Name)" row that renames its site;
            // Mono's does not, so the grid could not rename a component.
            ((IExtenderProviderService)host.GetService(typeof(IExtenderProviderService)))
                .AddExtenderProvider(new NameExtenderProvider());

            propertyGridWindow.UpdateHostSurfaceIfActive(surface);
            propertyGridWindow.UpdateHostIfActive(host);
            UpdateSelectable();
            propertyGridWindow.UpdateSelectedObjectIfActive(new object[] { host.RootComponent });
        }

        /// <summary>
        /// Сохраняет форму: код дизайнера пишется через DesignCodeWriter
        /// </summary>
        public void SaveHost()
        {
            loader.IsDesignerModified = true;
            hostControlInfo.DesignSurface.Flush();
        }

        private void UpdateSelectable()
        {
            propertyGridWindow.UpdateSelectableIfActive(host.Container.Components);
        }

        /// <summary>
        /// Свойство "(Name)" компонентов: имя их сайта
        /// </summary>
        [ProvideProperty("Name", typeof(IComponent))]
        private class NameExtenderProvider : IExtenderProvider
        {
            public bool CanExtend(object extendee)
            {
                return extendee is IComponent && ((IComponent)extendee).Site != null;
            }

            [ParenthesizePropertyName(true), Category("Design"), MergableProperty(false)]
            public string GetName(IComponent component)
            {
                return component.Site.Name;
            }

            public void SetName(IComponent component, string name)
            {
                component.Site.Name = name;
            }
        }
    }
}
