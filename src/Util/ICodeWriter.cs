using System.IO;
using Dorlalix.P5.Forms.Core.Util;

namespace Dorlalix.P5.Forms.Core.Util
{
    /// <summary>
    /// Обработчик
    /// </summary>
    public delegate void ChangedCodeSourceEventHandler
        (object sender, ChangedCodeSourceEventArgs e);
}

namespace Dorlalix.P5.Forms.Core
{
    /// <summary>
    /// Интерфейс записи кода
    /// </summary>
    public interface ICodeWriter
    {
        /// <summary>
        /// Изменение кода
        /// </summary>
        event ChangedCodeSourceEventHandler Changed;

        /// <summary>
        /// Поток
        /// </summary>
        TextWriter Writer { get; }

        /// <summary>
        /// Записывает все содержимое буфера в графический элемент      
        /// </summary>
        void Flush();
    }
}
