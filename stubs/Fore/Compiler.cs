// Stand-in for the maker's Fore compiler (which can't be had here): the compilation's settings and result.
using System.Collections.Generic;
using System.Reflection;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.Util;

namespace Dorlalix.Fore
{
    public interface ICodeSource
    {
        string Name { get; }
        string Content { get; }
    }

    public class StringCodeSource : ICodeSource
    {
        public StringCodeSource(string name, string content)
        {
            Name = name;
            Content = content;
        }

        public string Name { get; private set; }
        public string Content { get; set; }
    }

    public enum ResultType
    {
        Success,
        Fail,
        Error = Fail
    }

    public class CompilationResult
    {
        public ResultType ResultType { get; set; }
        public MessageBunch MessageBunch { get; } = new MessageBunch();
        public Ast.Program ProgramAst { get; set; }
    }

    public class CompilationConfig
    {
        public List<Assembly> References { get; } = new List<Assembly>();
        public IReferenceLoader ReferenceLoader { get; set; }
        /// <summary>The last phase to run: "syntax" or "semantic" (either case).</summary>
        public string StopPhase { get; set; }
        public string DefaultNamespace { get; set; }
        public List<ICodeSource> CodeSources { get; } = new List<ICodeSource>();
    }

    public class CompilationInfo
    {
        /// <summary>Set by a tool that compiles for its own use rather than for a build.</summary>
        public static bool isUtilCall;

        public CompilationInfo(int languageVersion)
        {
            LanguageVersion = languageVersion;
        }

        public int LanguageVersion { get; private set; }
        public CompilationConfig CompilationConfig { get; } = new CompilationConfig();
        public CompilationResult CompilationResult { get; } = new CompilationResult();
    }
}

namespace Dorlalix.Fore.Util
{
    /// <summary>Gives the assemblies whose types the semantic phase resolves against.</summary>
    public interface IReferenceLoader
    {
        IList<Assembly> Load(IList<Assembly> references);
    }

    /// <summary>Takes the References' Assembly objects as they are.</summary>
    public class AssemblyDirectLoader : IReferenceLoader
    {
        public IList<Assembly> Load(IList<Assembly> references)
        {
            return new List<Assembly>(references);
        }
    }
}
