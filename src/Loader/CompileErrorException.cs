/*
 * Exception that carries the CompilationResult of a failed compilation; the parameterless
 * constructor leaves the result null, and the property can set it later.
 */
namespace Dorlalix.P5.Forms.Core.Loader
{
    using Dorlalix.Fore;
    using System;
    public class CompileErrorException:Exception
    {
        private CompilationResult compilationResult;

        public CompilationResult CompilationResult
        {
            get 
            {
                return compilationResult;
            }
            set 
            {
                compilationResult = value;
            }
        }


        public CompileErrorException(CompilationResult compilationResult)
        {
            this.compilationResult = compilationResult;
        }

        public CompileErrorException():base()
        {

        }
    }
}
