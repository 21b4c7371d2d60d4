using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Dorlalix.P5.Forms.Core.Host;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// PropertyGrid с доступом к кнопке событий
    /// </summary>
    public class PropertyGridForeNet : PropertyGrid
    {
        /// <summary>
        /// The selected row's value when the mouse last went down in the rows' view.
        /// </summary>
        private object valueAtMouseDown;

        /// <summary>
        /// Конструктор
        /// </summary>
        public PropertyGridForeNet()
        {
            // .NET's grid shows an event's handler code on a double-click of its row; Mono's does
            // not, so its views (the rows' view stands inside a border control) are asked here.
            foreach (Control part in Controls)
                foreach (Control view in part.Controls)
                {
                    view.MouseDown += delegate { valueAtMouseDown = SelectedGridItem == null ? null : SelectedGridItem.Value; };
                    view.MouseDoubleClick += delegate { ShowEventCode(); };
                }
        }

        /// <summary>
        /// Показывает или скрывает кнопку вкладки событий
        /// </summary>
        public void ShowEvents(bool show)
        {
            ShowEventsButton(show);
        }

        /// <summary>
        /// Показывает код обработчика выбранного события
        /// </summary>
        private void ShowEventCode()
        {
            IEventBindingService events = Site == null ? null
                : (IEventBindingService)Site.GetService(typeof(IEventBindingService));
            if (events == null || SelectedGridItem == null || SelectedGridItem.PropertyDescriptor == null
                || !(SelectedObject is IComponent))
                return;
            PropertyDescriptor row = SelectedGridItem.PropertyDescriptor;
            EventDescriptor e = events.GetEvent(row);
            if (e == null)
                return;
            // Mono's grid steps a row to its next listed value on a double-click, before it
            // reports it, and saves the form; the handler the row had is put back and saved.
            if (!Equals(row.GetValue(SelectedObject), valueAtMouseDown))
            {
                row.SetValue(SelectedObject, valueAtMouseDown);
                ((ForeNetHostControlInfo)Site.GetService(typeof(ForeNetHostControlInfo))).DesignSurface.Flush();
            }
            // A row without a handler is first given one, as .NET's grid does.
            if (row.GetValue(SelectedObject) == null)
                row.SetValue(SelectedObject, events.CreateUniqueMethodName((IComponent)SelectedObject, e));
            events.ShowCode((IComponent)SelectedObject, e);
        }
    }
}
