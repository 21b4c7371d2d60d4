/*
 * Carries the class name before and after a FormNameChanged raised by
 * ForeNetHostControlInfo.FormClassName; on the first assignment the old name is null, since that
 * field starts unset.
 */
using System;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Параметры переименования формы
    /// </summary>
    public class FormNameChangedEventArgs : EventArgs
    {
        private readonly string oldName;
        private readonly string newName;

        public FormNameChangedEventArgs(string oldName, string newName)
        {
            this.oldName = oldName;
            this.newName = newName;
        }

        /// <summary>прежнее имя</summary>
        public string OldName
        {
            get { return oldName; }
        }

        /// <summary>новое имя</summary>
        public string NewName
        {
            get { return newName; }
        }
    }
}
