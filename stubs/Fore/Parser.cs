// Stand-in for the maker's Fore compiler (which can't be had here): the parser of the Fore subset that CodeDomVisitor reads.
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Message;

namespace Dorlalix.Fore.SyntaxAnalysis
{
    public partial class Parser
    {
        private static readonly Dictionary<string, Modifiers> modifiers = new Dictionary<string, Modifiers>
        {
            { "public", Modifiers.Public }, { "private", Modifiers.Private }, { "protected", Modifiers.Protected },
            { "friend", Modifiers.Friend }, { "partial", Modifiers.Partial }, { "shared", Modifiers.Shared }
        };
        private static readonly HashSet<string> methodKinds = new HashSet<string> { "sub", "function", "constructor" };
        private static readonly HashSet<string> declStarts = new HashSet<string>(modifiers.Keys)
        {
            "sub", "function", "constructor", "class", "namespace", "imports"
        };

        private string file, text;
        private List<Token> tokens;
        private List<int> starts, ends;
        private int pos;

        /// <summary>A syntax error, caught where the parser can resume.</summary>
        private class SyntaxError : Exception
        {
            public SyntaxError(FileRange where, string message) : base(message) { Where = where; }
            public FileRange Where { get; private set; }
        }

        /// <summary>Fills the program with the unit of the source.</summary>
        private void ParseFile(Ast.Program program)
        {
            file = source == null ? null : source.Name;
            text = source == null ? "" : source.Content ?? "";
            ForeLexer lexer = new ForeLexer(file, text, Messages);
            lexer.Run();
            tokens = lexer.Tokens;
            starts = lexer.Starts;
            ends = lexer.Ends;
            pos = 0;

            FileRange end = tokens[tokens.Count - 1].Location;
            FileRange whole = new FileRange(file, 1, 1, end.EndLine, end.EndColumn);
            program.Location = whole;
            CompileUnit unit = new CompileUnit { Location = whole };
            program.CompileUnits.Add(unit);
            NamespacesDecl top = new NamespacesDecl { Location = whole };
            unit.NamespacesList.Add(top);
            List<ImportDecl> imports = new List<ImportDecl>();
            while (Cur.Kind != TokenKind.End)
                Attempt(false, () =>
                {
                    int start = pos;
                    if (Accept("imports"))
                    {
                        ImportDecl import = new ImportDecl { Name = ParseQualName() };
                        Expect(";");
                        import.Location = From(start);
                        imports.Add(import);
                    }
                    else if (Accept("namespace"))
                        unit.NamespacesList.Add(ParseNamespace(start));
                    else
                        top.ClassList.Add(ParseClass());
                });
            foreach (NamespacesDecl ns in unit.NamespacesList)
                foreach (ImportDecl import in imports)
                    if (!ns.ImportNames.Contains(import))
                        ns.ImportNames.Add(import);
        }

        private NamespacesDecl ParseNamespace(int start)
        {
            NamespacesDecl ns = new NamespacesDecl();
            Header(start, () =>
            {
                ns.Name = ParseQualName();
                Accept(";");
            });
            ParseBlock("Namespace", new HashSet<string> { "namespace" }, false, () => ns.ClassList.Add(ParseClass()));
            ns.Location = From(start);
            return ns;
        }

        private ClassDecl ParseClass()
        {
            int start = pos;
            Modifiers mods = ParseModifiers();
            Expect("class");
            Token name = ExpectName();
            ClassDecl c = new ClassDecl { TotalModifers = mods, Name = new QualifiedName(name.Text) { Location = name.Location } };
            Header(start, () =>
            {
                if (Accept(":"))
                    do
                        c.BaseNames.Add(ParseType());
                    while (Accept(","));
            });
            c.OriginalValue = text.Substring(starts[start], ends[pos - 1] - starts[start]);
            Accept(";");
            ParseBlock("Class", new HashSet<string> { "class" }, false, () => ParseMember(c));
            c.Location = From(start);
            return c;
        }

        private void ParseMember(ClassDecl c)
        {
            int start = pos;
            Modifiers mods = ParseModifiers();
            if (Cur.Kind == TokenKind.Keyword && methodKinds.Contains(Cur.Text))
            {
                c.MethodList.Add(ParseMethod(start, mods));
                return;
            }
            Token name = ExpectName();
            Expect(":");
            TypeName type = ParseType();
            Expect(";");
            c.FieldList.Add(new FieldDecl { Name = name, Modifiers = mods, Type = type, Location = From(start) });
        }

        /// <summary>A method; after the name it never throws, so the method stays even with a broken header or body.</summary>
        private MethodDecl ParseMethod(int start, Modifiers mods)
        {
            string kind = Next().Text;
            MethodDecl m = new MethodDecl { Modifiers = mods, Name = ExpectName() };
            m.Kind = kind == "sub" ? MethodKind.Sub : kind == "function" ? MethodKind.Function : MethodKind.Constructor;
            try
            {
                if (Accept("(") && !Accept(")"))
                {
                    do
                    {
                        int p = pos;
                        ParameterDecl param = new ParameterDecl { ParamName = ExpectName() };
                        Expect(":");
                        param.TypeName = ParseType();
                        param.Location = From(p);
                        m.Parameters.Add(param);
                    }
                    while (Accept(";"));
                    Expect(")");
                }
                if (Accept(":"))
                    m.ReturnType = ParseType();
                Expect(";");
                Expect("begin");
            }
            catch (SyntaxError e)
            {
                Report(e);
                while (Cur.Kind != TokenKind.End && !Is(Cur, "begin") && !AtBlockEnd() && !AtDeclaration())
                    Next();
                if (!Accept("begin") && !(AtBlockEnd() && methodKinds.Contains(Peek(1).Text)))
                {
                    m.Location = From(start);
                    return m;
                }
            }
            string end = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            ParseBlock(end, methodKinds, true, () => m.Statements.Add(ParseStatement()));
            m.Location = From(start);
            return m;
        }

        /// <summary>Items up to "End (one of endKeywords);"; a missing end is reported where another block ends (or, in a method, a declaration starts).</summary>
        private void ParseBlock(string what, HashSet<string> endKeywords, bool inMethod, Action item)
        {
            while (true)
            {
                if (Is(Cur, "end") && Peek(1).Kind == TokenKind.Keyword && endKeywords.Contains(Peek(1).Text))
                {
                    Next();
                    Next();
                    Semicolon();
                    return;
                }
                if (Cur.Kind == TokenKind.End || AtBlockEnd() || inMethod && AtDeclaration())
                {
                    Report(Fail("'End " + what + "' expected"));
                    return;
                }
                Attempt(inMethod, item);
            }
        }

        private Statement ParseStatement()
        {
            int start = pos;
            Statement s;
            if (Accept("var"))
            {
                VarStatement v = new VarStatement { Name = ExpectName() };
                Expect(":");
                v.Type = ParseType();
                if (Accept(":="))
                    v.Init = ParseExpression();
                s = v;
            }
            else
            {
                Expression left = ParseExpression();
                if (Accept(":="))
                    s = new AssignStatement { Left = left, Right = ParseExpression() };
                else if (Is(Cur, "+=") || Is(Cur, "-="))
                {
                    bool remove = Next().Text == "-=";
                    if (!(left is MemberExpression))
                        throw new SyntaxError(left.Location, "An event (target.Name) is expected before '+=' or '-='");
                    s = new EventStatement { Event = (MemberExpression)left, IsRemove = remove, Handler = ParseExpression() };
                }
                else
                    s = new ExpressionStatement { Expression = left };
            }
            Expect(";");
            s.Location = From(start);
            return s;
        }

        private Expression ParseExpression()
        {
            int start = pos;
            Expression e = ParseTerm();
            while (Accept("or"))
                e = new OrExpression { Left = e, Right = ParseTerm(), Location = From(start) };
            return e;
        }

        /// <summary>[-] Primary { "." Name | "(" args ")" }; a minus folds into the number after it.</summary>
        private Expression ParseTerm()
        {
            int start = pos;
            Expression e;
            if (Accept("-"))
            {
                if (Cur.Kind != TokenKind.Number)
                    throw Fail("A number is expected after '-'");
                e = new LiteralExpression { Value = Number(Next(), true), Location = From(start) };
            }
            else
                e = ParsePrimary();
            while (true)
            {
                if (Accept("."))
                {
                    if (Cur.Kind != TokenKind.Name && Cur.Kind != TokenKind.Keyword)
                        throw Fail("A member name is expected");
                    Next();
                    e = new MemberExpression { Target = e, Name = Written(pos - 1), Location = From(start) };
                }
                else if (Accept("("))
                {
                    InvokeExpression call = new InvokeExpression { Target = e };
                    ParseList(call.Arguments, ")");
                    call.Location = From(start);
                    e = call;
                }
                else
                    return e;
            }
        }

        private Expression ParsePrimary()
        {
            int start = pos;
            Token t = Next();
            if (t.Kind == TokenKind.Name)
                return new NameExpression { Name = t.Text, Location = t.Location };
            if (t.Kind == TokenKind.String || t.Kind == TokenKind.Char || t.Kind == TokenKind.Number)
                return new LiteralExpression { Value = t.Kind == TokenKind.Number ? Number(t, false) : t.Value, Location = t.Location };
            if (Is(t, "self"))
                return new SelfExpression { Location = t.Location };
            if (Is(t, "true") || Is(t, "false") || Is(t, "null"))
                return new LiteralExpression { Value = t.Text == "null" ? null : (object)(t.Text == "true"), Location = t.Location };
            if (Is(t, "new"))
            {
                TypeName type = ParseType();
                if (type.IsArray)
                {
                    Expect("{");
                    NewArrayExpression array = new NewArrayExpression { Type = type };
                    ParseList(array.Items, "}");
                    array.Location = From(start);
                    return array;
                }
                Expect("(");
                NewExpression create = new NewExpression { Type = type };
                ParseList(create.Arguments, ")");
                create.Location = From(start);
                return create;
            }
            if (Is(t, "("))
            {
                Expression inner = ParseExpression();
                if (Accept("as"))
                {
                    TypeName type = ParseType();
                    Expect(")");
                    return new CastExpression { Operand = inner, Type = type, Location = From(start) };
                }
                Expect(")");
                return inner;
            }
            pos = start;
            throw Fail("An expression is expected");
        }

        /// <summary>Expressions separated by ',' up to the closing symbol; the opening one is already read.</summary>
        private void ParseList(List<Expression> list, string close)
        {
            if (Accept(close))
                return;
            do
                list.Add(ParseExpression());
            while (Accept(","));
            Expect(close);
        }

        private TypeName ParseType()
        {
            int start = pos;
            TypeName type = new TypeName { Name = ParseQualName() };
            if (Accept("["))
            {
                Expect("]");
                type.IsArray = true;
            }
            type.Location = From(start);
            return type;
        }

        private QualifiedName ParseQualName()
        {
            int start = pos;
            QualifiedName name = new QualifiedName();
            name.Names.Add(ExpectName().Text);
            while (Accept("."))
                name.Names.Add(ExpectName().Text);
            name.Location = From(start);
            return name;
        }

        private Modifiers ParseModifiers()
        {
            Modifiers mods = Modifiers.None, m;
            while (Cur.Kind == TokenKind.Keyword && modifiers.TryGetValue(Cur.Text, out m))
            {
                mods |= m;
                Next();
            }
            return mods;
        }

        private object Number(Token t, bool negative)
        {
            object value = negative ? ForeLexer.NumberValue(t.Text, true) : t.Value;
            if (value == null)
                throw new SyntaxError(t.Location, "Invalid number '" + (negative ? "-" : "") + t.Text + "'");
            return value;
        }

        // Recovery

        /// <summary>Skips past the next ';', or up to a block's end (outside a method also up to a declaration).</summary>
        private void Sync(int start, bool inMethod)
        {
            if (pos == start)
                Next();
            while (Cur.Kind != TokenKind.End && !Is(tokens[pos - 1], ";") && !AtBlockEnd() && (inMethod || !AtDeclaration()))
                Next();
        }

        /// <summary>Parses an item; on an error reports it and skips to where the next item may start.</summary>
        private void Attempt(bool inMethod, Action item)
        {
            int start = pos;
            try
            {
                item();
            }
            catch (SyntaxError e)
            {
                Report(e);
                Sync(start, inMethod);
            }
        }

        /// <summary>Parses the rest of a header that begins at the token start; on an error reports it and skips the rest of the line.</summary>
        private void Header(int start, Action rest)
        {
            try
            {
                rest();
            }
            catch (SyntaxError e)
            {
                Report(e);
                while (Cur.Kind != TokenKind.End && Cur.Location.StartLine == tokens[start].Location.StartLine)
                    Next();
            }
        }

        private bool AtBlockEnd()
        {
            Token next = Peek(1);
            return Is(Cur, "end") && next.Kind == TokenKind.Keyword &&
                   (methodKinds.Contains(next.Text) || next.Text == "class" || next.Text == "namespace");
        }

        private bool AtDeclaration() { return Cur.Kind == TokenKind.Keyword && declStarts.Contains(Cur.Text); }

        private void Report(SyntaxError e) { Messages.Add(new CompileError(e.Where, e.Message)); }

        private SyntaxError Fail(string message)
        {
            return new SyntaxError(Cur.Location, message + ", found '" + Cur.Text + "'");
        }

        private void Semicolon()
        {
            if (!Accept(";"))
                Report(Fail("';' expected"));
        }

        // Tokens

        private Token Cur { get { return tokens[pos]; } }

        private Token Peek(int n) { return tokens[Math.Min(pos + n, tokens.Count - 1)]; }

        private Token Next()
        {
            Token t = tokens[pos];
            if (pos < tokens.Count - 1)
                pos++;
            return t;
        }

        /// <summary>A token's text as written (a keyword keeps its case).</summary>
        private string Written(int index) { return text.Substring(starts[index], ends[index] - starts[index]); }

        /// <summary>The span from the token at start to the last one read.</summary>
        private FileRange From(int start)
        {
            FileRange first = tokens[start].Location, last = tokens[Math.Max(start, pos - 1)].Location;
            return new FileRange(file, first.StartLine, first.StartColumn, last.EndLine, last.EndColumn);
        }

        /// <summary>True when the token is the keyword (lower case) or the symbol.</summary>
        private static bool Is(Token t, string text)
        {
            return (t.Kind == TokenKind.Keyword || t.Kind == TokenKind.Symbol) && t.Text == text;
        }

        private bool Accept(string text)
        {
            if (!Is(Cur, text))
                return false;
            Next();
            return true;
        }

        private void Expect(string text)
        {
            if (!Accept(text))
                throw Fail("'" + text + "' expected");
        }

        private Token ExpectName()
        {
            if (Cur.Kind != TokenKind.Name)
                throw Fail("A name is expected");
            return Next();
        }
    }
}
