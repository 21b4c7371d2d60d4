using System.IO;

namespace Dorlalix.P5.Forms.Core.Util
{
    /// <summary>
    /// Запись кода в строку: Writer копит текст, Flush переносит его в SavedContent и сообщает
    /// об изменении
    /// </summary>
    public class StringCodeWriter : ICodeWriter
    {
        private readonly StringWriter writer = new StringWriter();
        private string savedContent = "";
        private bool isModified;
        private int cursorPosition;

        /// <summary>
        /// Изменение кода
        /// </summary>
        public event ChangedCodeSourceEventHandler Changed;

        /// <summary>
        /// Поток
        /// </summary>
        public TextWriter Writer
        {
            get { return writer; }
        }

        /// <summary>
        /// Последний записанный текст
        /// </summary>
        public string SavedContent
        {
            get { return savedContent; }
            set { savedContent = value; }
        }

        /// <summary>
        /// Признак изменения
        /// </summary>
        public bool IsModified
        {
            get { return isModified; }
            set { isModified = value; }
        }

        /// <summary>
        /// Позиция курсора в тексте
        /// </summary>
        public int CursorPosition
        {
            get { return cursorPosition; }
            set { cursorPosition = value; }
        }

        /// <summary>
        /// Переносит буфер в SavedContent и сообщает об изменении
        /// </summary>
        public void Flush()
        {
            // Text written to Writer since the last flush is appended; with nothing written, the
            // content set directly into SavedContent is passed on as it is.
            savedContent += writer.ToString();
            writer.GetStringBuilder().Length = 0;
            if (Changed != null)
                Changed(this, new ChangedCodeSourceEventArgs(savedContent, cursorPosition));
        }
    }
}
