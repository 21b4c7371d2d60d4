// Stand-in for the maker's Fore compiler (which can't be had here): source locations and tokens.
namespace Dorlalix.Fore.Lexer
{
    /// <summary>A span of a file; new FileRange() means "not found".</summary>
    public struct FileRange
    {
        public FileRange(string fileName, int startLine, int startColumn, int endLine, int endColumn)
        {
            FileName = fileName;
            StartLine = startLine;
            StartColumn = startColumn;
            EndLine = endLine;
            EndColumn = endColumn;
        }

        public string FileName { get; private set; }
        public int StartLine { get; private set; }
        public int StartColumn { get; private set; }
        public int EndLine { get; private set; }
        public int EndColumn { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}({1},{2})", FileName, StartLine, StartColumn);
        }
    }

    public enum TokenKind { Name, Keyword, String, Char, Number, Symbol, End }

    /// <summary>A token; ToString gives its text.</summary>
    public class Token
    {
        public Token(TokenKind kind, string text, object value, FileRange location)
        {
            Kind = kind;
            Text = text;
            Value = value;
            Location = location;
        }

        public TokenKind Kind { get; private set; }
        /// <summary>The text as written (a keyword in lower case).</summary>
        public string Text { get; private set; }
        /// <summary>The value of a literal.</summary>
        public object Value { get; private set; }
        public FileRange Location { get; private set; }

        public override string ToString() { return Text; }
    }
}
