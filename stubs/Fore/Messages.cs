// Stand-in for the maker's Fore compiler (which can't be had here): compiler messages.
using System.Collections.Generic;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Message
{
    public abstract class AbstractMessage
    {
        protected AbstractMessage(FileRange location, string text)
        {
            RelatedLocation = location;
            Text = text;
        }

        public FileRange RelatedLocation { get; private set; }
        public string Text { get; private set; }

        public override string ToString() { return RelatedLocation + ": " + Text; }
    }

    /// <summary>An error; any of them fails the compilation.</summary>
    public class CompileError : AbstractMessage
    {
        public CompileError(FileRange location, string text) : base(location, text) { }
    }

    public class MessageBunch
    {
        public List<AbstractMessage> Messages { get; } = new List<AbstractMessage>();
    }
}
