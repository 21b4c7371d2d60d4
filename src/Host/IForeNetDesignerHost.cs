using System;
using System.ComponentModel.Design;
using Microsoft.CSharp;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Делегат изменения имени формы
    /// </summary>
    public delegate void DesignerFormEventHandler
        (object sender, EventArgs e);

    /// <summary>
    /// Делагат сообщений об ошибках
    /// </summary>
    public delegate void ErrorMessageEventHandler
        (object sender, ErrorMessageEventArgs e);
}
