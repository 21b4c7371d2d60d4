using Dorlalix.Fore.Ast;

namespace Dorlalix.P5.Forms.Core.CodeDom
{
    /// <summary>
    /// Процессор с сохранением формы
    /// </summary>
    public interface IAstProcessor
    {
        /// <summary>
        /// Процессирует.
        /// </summary>
        /// <param name="program">Программа.</param>
        Dorlalix.Fore.Ast.CompileUnit Process(Dorlalix.Fore.Ast.Program program);
    }
}
