using Microsoft.CSharp;
using System.Windows.Forms;
using System.Resources;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Подписчик на событие переименования формы
    /// </summary>
    /// <param name="sender">вызывающий объект</param>
    /// <param name="e">параметры</param>
    public delegate void FormNameChangedEventHandler
        (object sender, FormNameChangedEventArgs e);
}
