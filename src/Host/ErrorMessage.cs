/*
 * Immutable record of why loading a form into the designer failed. It holds a compilation result
 * with its messages, a designer error text, and two flags saying whether compilation or designer
 * construction failed. All four values are fixed in the constructor and only read afterwards.
 * ForeNetHostControlInfo.Error passes one to ErrorOccurred handlers inside ErrorMessageEventArgs.
 */
using Dorlalix.Fore;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Ошибка дизайнера: то же, что четыре свойства ошибок загрузчика
    /// </summary>
    public class ErrorMessage
    {
        private readonly CompilationResult compilationResult;
        private readonly string designerLoadErrorMsg;
        private readonly bool isCompileError;
        private readonly bool isDesignerLoadError;

        /// <summary>
        /// Arguments are stored as given with no checks, so either of the first two may be null
        /// whatever the flags say.
        /// </summary>
        public ErrorMessage(CompilationResult compilationResult, string designerLoadErrorMsg,
            bool isCompileError, bool isDesignerLoadError)
        {
            this.compilationResult = compilationResult;
            this.designerLoadErrorMsg = designerLoadErrorMsg;
            this.isCompileError = isCompileError;
            this.isDesignerLoadError = isDesignerLoadError;
        }

        /// <summary>результат компиляции с сообщениями</summary>
        public CompilationResult CompilationResult
        {
            get { return compilationResult; }
        }

        /// <summary>сообщения дизайнера</summary>
        public string DesignerLoadErrorMsg
        {
            get { return designerLoadErrorMsg; }
        }

        /// <summary>ошибка компиляции при загрузке</summary>
        public bool IsCompileError
        {
            get { return isCompileError; }
        }

        /// <summary>ошибка построения дизайнера</summary>
        public bool IsDesignerLoadError
        {
            get { return isDesignerLoadError; }
        }
    }
}
