// Stand-in for the maker's Fore compiler (which can't be had here): the lexer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Dorlalix.Fore.Message;

namespace Dorlalix.Fore.Lexer
{
    /// <summary>Splits a source into tokens; a bad character or literal is reported and the scan goes on.</summary>
    internal class ForeLexer
    {
        private static readonly HashSet<string> keywords = new HashSet<string>(
            ("imports namespace end class public private protected friend partial shared sub function constructor " +
             "begin var self new as or true false null").Split(' '), StringComparer.OrdinalIgnoreCase);

        private readonly string file, text;
        private readonly List<AbstractMessage> messages;
        private int pos, line = 1, lineStart;

        public ForeLexer(string file, string text, List<AbstractMessage> messages)
        {
            this.file = file;
            this.text = text ?? "";
            this.messages = messages;
        }

        public List<Token> Tokens { get; } = new List<Token>();
        /// <summary>The offsets of each token in the text, end exclusive.</summary>
        public List<int> Starts { get; } = new List<int>();
        public List<int> Ends { get; } = new List<int>();

        public void Run()
        {
            while (true)
            {
                SkipBlanks();
                int start = pos, column = Column;
                if (pos >= text.Length)
                {
                    Add(TokenKind.End, "end of file", null, start, column);
                    return;
                }
                char c = text[pos];
                if (char.IsLetter(c) || c == '_')
                {
                    while (pos < text.Length && IsNamePart(text[pos]))
                        pos++;
                    string word = text.Substring(start, pos - start);
                    if (keywords.Contains(word))
                        Add(TokenKind.Keyword, word.ToLowerInvariant(), null, start, column);
                    else
                        Add(TokenKind.Name, word, null, start, column);
                }
                else if (IsDigit(c))
                    ScanNumber(start, column);
                else if (c == '"' || c == '\'')
                    ScanQuoted(c, start, column);
                else
                {
                    string two = pos + 1 < text.Length ? text.Substring(pos, 2) : "";
                    if (two == ":=" || two == "+=" || two == "-=")
                        pos += 2;
                    else if (":;,.()[]{}-".IndexOf(c) >= 0)
                        pos++;
                    else
                    {
                        pos++;
                        Error(column, "Unexpected character '" + c + "'");
                        continue;
                    }
                    Add(TokenKind.Symbol, text.Substring(start, pos - start), null, start, column);
                }
            }
        }

        /// <summary>The value of a number as written (suffix L, F or M, a point for Double), or null when it doesn't fit.</summary>
        public static object NumberValue(string written, bool negative)
        {
            char suffix = char.ToUpperInvariant(written[written.Length - 1]);
            string digits = IsDigit(suffix) ? written : written.Substring(0, written.Length - 1);
            bool point = digits.IndexOf('.') >= 0;
            if (negative)
                digits = "-" + digits;
            NumberStyles style = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            CultureInfo ci = CultureInfo.InvariantCulture;
            int i; long l; double d; float f; decimal m;
            switch (suffix)
            {
                case 'L': return !point && long.TryParse(digits, style, ci, out l) ? (object)l : null;
                case 'F': return float.TryParse(digits, style, ci, out f) ? (object)f : null;
                case 'M': return decimal.TryParse(digits, style, ci, out m) ? (object)m : null;
                default:
                    if (point)
                        return double.TryParse(digits, style, ci, out d) ? (object)d : null;
                    return int.TryParse(digits, style, ci, out i) ? (object)i : null;
            }
        }

        private int Column { get { return pos - lineStart + 1; } }

        private static bool IsDigit(char c) { return c >= '0' && c <= '9'; }

        private static bool IsNamePart(char c) { return char.IsLetterOrDigit(c) || c == '_'; }

        private void ScanNumber(int start, int column)
        {
            while (pos < text.Length && IsDigit(text[pos]))
                pos++;
            if (pos + 1 < text.Length && text[pos] == '.' && IsDigit(text[pos + 1]))
            {
                pos++;
                while (pos < text.Length && IsDigit(text[pos]))
                    pos++;
            }
            if (pos < text.Length && "lLfFmM".IndexOf(text[pos]) >= 0)
                pos++;
            if (pos < text.Length && IsNamePart(text[pos]))
            {
                while (pos < text.Length && IsNamePart(text[pos]))
                    pos++;
                Error(column, "Invalid number '" + text.Substring(start, pos - start) + "'");
                return;
            }
            string written = text.Substring(start, pos - start);
            Add(TokenKind.Number, written, NumberValue(written, false), start, column);
        }

        private void ScanQuoted(char quote, int start, int column)
        {
            pos++;
            StringBuilder sb = new StringBuilder();
            bool closed = false;
            while (pos < text.Length && text[pos] != '\n')
            {
                char ch = text[pos++];
                if (ch == quote)
                {
                    closed = true;
                    break;
                }
                sb.Append(ch == '\\' ? Escape() : ch);
            }
            string kind = quote == '"' ? "string" : "char";
            if (!closed)
                Error(column, "Unterminated " + kind);
            if (quote == '"')
                Add(TokenKind.String, text.Substring(start, pos - start), sb.ToString(), start, column);
            else
            {
                if (sb.Length != 1 && closed)
                    Error(column, "A char literal holds one character");
                Add(TokenKind.Char, text.Substring(start, pos - start), sb.Length > 0 ? sb[0] : '\0', start, column);
            }
        }

        private char Escape()
        {
            if (pos >= text.Length || text[pos] == '\n')
            {
                Error(Column, "Escape at the end of a line");
                return '\\';
            }
            char e = text[pos++];
            switch (e)
            {
                case 'n': return '\n';
                case 'r': return '\r';
                case 't': return '\t';
                case '0': return '\0';
                case '\\': case '"': case '\'': return e;
                case 'u':
                    ushort code;
                    if (pos + 4 <= text.Length &&
                        ushort.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                    {
                        pos += 4;
                        return (char)code;
                    }
                    break;
            }
            Error(Column - 1, "Unknown escape '\\" + e + "'");
            return e;
        }

        private void SkipBlanks()
        {
            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == '\n')
                {
                    pos++;
                    line++;
                    lineStart = pos;
                }
                else if (char.IsWhiteSpace(c))
                    pos++;
                else if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '/')
                {
                    while (pos < text.Length && text[pos] != '\n')
                        pos++;
                }
                else
                    return;
            }
        }

        private void Add(TokenKind kind, string tokenText, object value, int start, int column)
        {
            Tokens.Add(new Token(kind, tokenText, value, new FileRange(file, line, column, line, Column)));
            Starts.Add(start);
            Ends.Add(pos);
        }

        private void Error(int column, string message)
        {
            messages.Add(new CompileError(new FileRange(file, line, column, line, column + 1), message));
        }
    }
}
