using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// PropertyGrid с доступом к кнопке событий
    /// </summary>
    public class PropertyGridForeNet : PropertyGrid
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public PropertyGridForeNet()
        {
            // .NET's grid shows an event's handler code on a double-click of its row; Mono's does
            // not, so its views (the rows' view stands inside a border control) are asked here.
            foreach (Control part in Controls)
                foreach (Control view in part.Controls)
                    view.MouseDoubleClick += delegate { ShowEventCode(); };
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
            // A row without a handler is first given one, as .NET's grid does.
            if (row.GetValue(SelectedObject) == null)
                row.SetValue(SelectedObject, events.CreateUniqueMethodName((IComponent)SelectedObject, e));
            events.ShowCode((IComponent)SelectedObject, e);
        }
    }
}
