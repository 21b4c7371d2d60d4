/*
 * Wraps one ErrorMessage so ForeNetHostControlInfo's ErrorOccurred event can hand it to handlers;
 * it is null when Error is set to null.
 */
using System;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Параметры сообщения об ошибке
    /// </summary>
    public class ErrorMessageEventArgs : EventArgs
    {
        private readonly ErrorMessage error;

        public ErrorMessageEventArgs(ErrorMessage error)
        {
            this.error = error;
        }

        /// <summary>ошибка</summary>
        public ErrorMessage Error
        {
            get { return error; }
        }
    }
}
