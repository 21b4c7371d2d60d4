/*
 * Immutable payload of StringCodeWriter.Changed: the writer's whole saved text after a flush, plus
 * its cursor position. ForeNetHostControl's handler copies only Content into DesignCodeSource.
 */
using System;

namespace Dorlalix.P5.Forms.Core.Util
{
    /// <summary>
    /// Параметры изменения кода: новый текст и позиция курсора
    /// </summary>
    public class ChangedCodeSourceEventArgs : EventArgs
    {
        private readonly string content;
        private readonly int cursorPosition;

        public ChangedCodeSourceEventArgs(string content, int cursorPosition)
        {
            this.content = content;
            this.cursorPosition = cursorPosition;
        }

        /// <summary>текст</summary>
        public string Content
        {
            get { return content; }
        }

        /// <summary>позиция курсора</summary>
        public int CursorPosition
        {
            get { return cursorPosition; }
        }
    }
}
