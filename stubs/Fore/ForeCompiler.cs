// Stand-in for the maker's Fore compiler (which can't be had here): the compiler's phases.
using System;
using System.Collections.Generic;
using System.Linq;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.SyntaxAnalysis;

namespace Dorlalix.Fore
{
    public class ForeCompiler
    {
        private readonly CompilationInfo info;

        public ForeCompiler(CompilationInfo info)
        {
            this.info = info;
        }

        /// <summary>Parses every code source, then runs the semantic phase unless StopPhase is "syntax".</summary>
        public void Compile()
        {
            CompilationConfig config = info.CompilationConfig;
            CompilationResult result = info.CompilationResult;
            List<AbstractMessage> messages = result.MessageBunch.Messages;
            messages.Clear();
            Ast.Program program = new Ast.Program();
            try
            {
                foreach (ICodeSource source in config.CodeSources)
                {
                    if (source == null)
                        continue;
                    Parser parser = new Parser(source, info.LanguageVersion);
                    Ast.Program parsed = parser.Parse();
                    messages.AddRange(parser.Messages);
                    if (program.CompileUnits.Count == 0)
                        program.Location = parsed.Location;
                    foreach (CompileUnit unit in parsed.CompileUnits)
                    {
                        unit.NamespacesList[0].Name = new QualifiedName(config.DefaultNamespace);
                        program.CompileUnits.Add(unit);
                    }
                }
                if (!string.Equals(config.StopPhase, "syntax", StringComparison.OrdinalIgnoreCase))
                    new SemanticAnalyzer(config, messages).Run(program);
            }
            catch (Exception e)
            {
                messages.Add(new CompileError(program.Location, "Internal compiler error: " + e.Message));
            }
            result.ProgramAst = program;
            result.ResultType = messages.Exists(m => m is CompileError) ? ResultType.Fail : ResultType.Success;
        }
    }
}

namespace Dorlalix.Fore.SyntaxAnalysis
{
    public partial class Parser
    {
        private readonly ICodeSource source;

        public Parser(ICodeSource source, int languageVersion)
        {
            this.source = source;
        }

        /// <summary>The errors of the last Parse (added to the contract: the compiler collects them).</summary>
        public List<AbstractMessage> Messages { get; } = new List<AbstractMessage>();

        /// <summary>One CompileUnit for the source; never throws, errors go to Messages.</summary>
        public Ast.Program Parse()
        {
            Messages.Clear();
            Ast.Program program = new Ast.Program();
            try
            {
                ParseFile(program);
            }
            catch (Exception e)
            {
                Messages.Add(new CompileError(new FileRange(source == null ? null : source.Name, 1, 1, 1, 1),
                    "Internal parser error: " + e.Message));
            }
            if (program.CompileUnits.Count == 0)
                program.CompileUnits.Add(new CompileUnit { NamespacesList = { new NamespacesDecl() } });
            List<AbstractMessage> inOrder = Messages.OrderBy(m => m.RelatedLocation.StartLine)
                .ThenBy(m => m.RelatedLocation.StartColumn).ToList();
            Messages.Clear();
            Messages.AddRange(inOrder);
            return program;
        }
    }
}
