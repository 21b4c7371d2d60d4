using System.Windows.Forms;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    /// <summary>
    /// PropertyGrid с доступом к кнопке событий
    /// </summary>
    public class PropertyGridForeNet : PropertyGrid
    {
        /// <summary>
        /// Показывает или скрывает кнопку вкладки событий
        /// </summary>
        public void ShowEvents(bool show)
        {
            ShowEventsButton(show);
        }
    }
}
