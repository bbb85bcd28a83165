// Stand-in for SQL Server: T-SQL batches cut into tokens and statements, and the statements that
// the stand-in runs itself (variables, control flow, procedures) told apart from plain SQL.
using System.Text;

namespace SqlServerStandIn;

public enum TokenKind { Word, Ident, String, Number, Variable, Symbol }

public sealed class Token
{
    public TokenKind Kind;
    public string Text;

    public Token(TokenKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }

    public bool Is(string word) => (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Ident;
    public string Lower => Text.ToLowerInvariant();

    public override string ToString() => Kind switch
    {
        TokenKind.Ident => "\"" + Text.Replace("\"", "\"\"") + "\"",
        TokenKind.String => "'" + Text.Replace("'", "''") + "'",
        _ => Text
    };

    public static string Join(IEnumerable<Token> tokens) => string.Join(" ", tokens);
}

public static class Tokenizer
{
    public static List<Token> Tokenize(string sql)
    {
        var tokens = new List<Token>();
        var i = 0;
        while (i < sql.Length)
        {
            var c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(sql, i + 1) == '-') { while (i < sql.Length && sql[i] != '\n') i++; continue; }
            if (c == '/' && At(sql, i + 1) == '*') { var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = end < 0 ? sql.Length : end + 2; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && At(sql, i + 1) == '\''))
            {
                if (c != '\'') i++;
                tokens.Add(new Token(TokenKind.String, Quoted(sql, ref i, '\'')));
                continue;
            }
            if (c == '[') { tokens.Add(new Token(TokenKind.Ident, Quoted(sql, ref i, ']'))); continue; }
            if (c == '"') { tokens.Add(new Token(TokenKind.Ident, Quoted(sql, ref i, '"'))); continue; }
            var start = i;
            if (c == '@')
            {
                i++;
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '@' or '#' or '$')) i++;
                tokens.Add(new Token(TokenKind.Variable, sql.Substring(start, i - start)));
                continue;
            }
            if (char.IsLetter(c) || c is '_' or '#')
            {
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '#' or '$')) i++;
                tokens.Add(new Token(TokenKind.Word, sql.Substring(start, i - start)));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(sql, i + 1))))
            {
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.' || ((sql[i] is '+' or '-') && sql[i - 1] is 'e' or 'E'))) i++;
                tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                continue;
            }
            var two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "||" or "+=" or "-=")
            {
                tokens.Add(new Token(TokenKind.Symbol, two));
                i += 2;
                continue;
            }
            tokens.Add(new Token(TokenKind.Symbol, c.ToString()));
            i++;
        }
        return tokens;
    }

    private static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    private static string Quoted(string sql, ref int i, char close)
    {
        var text = new StringBuilder();
        i++;
        while (i < sql.Length)
        {
            if (sql[i] == close)
            {
                if (At(sql, i + 1) == close) { text.Append(close); i += 2; continue; }
                i++;
                return text.ToString();
            }
            text.Append(sql[i++]);
        }
        // The error goes out with the default number 50000, whereas SQL Server reports this as
        // error 105.
        throw new SqlError("Unclosed quotation mark after the character string '" + text + "'.");
    }
}

/// <summary>
/// Cuts a batch into statements: at semicolons, and where a keyword starts a statement, as
/// T-SQL needs no semicolons between statements.
/// </summary>
public static class Splitter
{
    private static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "insert", "update", "delete", "declare", "set", "exec", "execute", "create", "drop", "alter",
        "truncate", "if", "while", "begin", "end", "else", "return", "print", "commit", "rollback", "use"
    };

    public static List<List<Token>> Split(List<Token> tokens)
    {
        var statements = new List<List<Token>>();
        var current = new List<Token>();
        int depth = 0, caseDepth = 0;
        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            if (current.Count == 2 && (current[0].Is("create") || current[0].Is("alter")) && (current[1].Is("proc") || current[1].Is("procedure")))
            {
                current.AddRange(tokens.Skip(i));
                break;
            }
            if (token.Is("(")) depth++;
            else if (token.Is(")")) depth--;
            else if (token.Is("case")) caseDepth++;
            else if (token.Is("end") && caseDepth > 0) { caseDepth--; current.Add(token); continue; }
            if (depth == 0 && token.Is(";"))
            {
                Close(statements, ref current);
                continue;
            }
            if (depth == 0 && token.Kind == TokenKind.Word && Starts.Contains(token.Text) && current.Count > 0
                && !(token.Is("else") && caseDepth > 0) && !Continues(current, token))
            {
                Close(statements, ref current);
            }
            current.Add(token);
        }
        Close(statements, ref current);
        return statements;
    }

    private static bool Continues(List<Token> current, Token token)
    {
        var previous = current[^1];
        if (token.Is("select"))
        {
            if (previous.Is("union") || previous.Is("all") || previous.Is("except") || previous.Is("intersect") || previous.Is("as")) return true;
            return current[0].Is("insert") && !current.Any(t => t.Is("values") || t.Is("select"));
        }
        if (token.Is("set")) return current[0].Is("update") && !current.Any(t => t.Is("set"));
        if (token.Is("if")) return previous.Is("table") || previous.Is("procedure") || previous.Is("proc") || previous.Is("view") || previous.Is("index");
        return false;
    }

    private static void Close(List<List<Token>> statements, ref List<Token> current)
    {
        if (current.Count > 0) statements.Add(current);
        current = new List<Token>();
    }
}

public abstract class Node
{
}

public sealed class Block : Node { public List<Node> Body = new(); }
public sealed class Plain : Node { public List<Token> Tokens; }
public sealed class Ignored : Node { }
public sealed class FormatOnly : Node { public bool On; }
public sealed class Declare : Node { public List<(string Name, string Type, List<Token> Value)> Variables = new(); }
public sealed class SetVariable : Node { public string Name; public string Operator; public List<Token> Value; }
public sealed class SelectAssign : Node { public List<(string Name, List<Token> Value)> Items = new(); public List<Token> Rest; }
public sealed class While : Node { public List<Token> Condition; public Node Body; }
public sealed class If : Node { public List<Token> Condition; public Node Then, Else; }
public sealed class Return : Node { public List<Token> Value; }
public sealed class Exec : Node { public string Result; public string Procedure; public List<(string Name, List<Token> Value, bool Output)> Arguments = new(); }
public sealed class CreateProcedure : Node { public Procedure Procedure; }
public sealed class DropProcedure : Node { public string Name; }
public sealed class InsertBulk : Node { public string Table; }

public sealed class Procedure
{
    public string Name;
    public List<(string Name, string Type, List<Token> Default, bool Output)> Parameters = new();
    public List<Token> Body;
}

public static class Parser
{
    public static Block Parse(string sql)
    {
        var statements = Splitter.Split(Tokenizer.Tokenize(sql));
        var block = new Block();
        var i = 0;
        while (i < statements.Count) block.Body.Add(ParseOne(statements, ref i));
        return block;
    }

    private static Node ParseOne(List<List<Token>> statements, ref int i)
    {
        var s = statements[i++];
        var first = s[0];
        if (first.Is("begin") && (s.Count == 1 || !(s[1].Is("tran") || s[1].Is("transaction"))))
        {
            var block = new Block();
            while (i < statements.Count && !(statements[i].Count == 1 && statements[i][0].Is("end"))) block.Body.Add(ParseOne(statements, ref i));
            i++;
            return block;
        }
        if (first.Is("while")) return new While { Condition = s.Skip(1).ToList(), Body = ParseOne(statements, ref i) };
        if (first.Is("if"))
        {
            var node = new If { Condition = s.Skip(1).ToList(), Then = ParseOne(statements, ref i) };
            if (i < statements.Count && statements[i].Count == 1 && statements[i][0].Is("else"))
            {
                i++;
                node.Else = ParseOne(statements, ref i);
            }
            return node;
        }
        if (first.Is("declare")) return ParseDeclare(s);
        if (first.Is("set"))
        {
            if (s.Count > 2 && s[1].Kind == TokenKind.Variable) return new SetVariable { Name = s[1].Text, Operator = s[2].Text, Value = s.Skip(3).ToList() };
            // A SET of any option other than FMTONLY has no effect here, whereas SQL Server
            // applies it; NOCOUNT, for one, drops the row counts from DONE tokens there.
            if (s.Count > 2 && s[1].Is("fmtonly")) return new FormatOnly { On = s[2].Is("on") };
            return new Ignored();
        }
        if (first.Is("select") && s.Count > 2 && s[1].Kind == TokenKind.Variable && s[2].Is("=")) return ParseSelectAssign(s);
        if (first.Is("exec") || first.Is("execute")) return ParseExec(s);
        if (first.Is("insert") && s.Count > 2 && s[1].Is("bulk")) return new InsertBulk { Table = LastName(s, 2, out _) };
        if (first.Is("return")) return new Return { Value = s.Skip(1).ToList() };
        if ((first.Is("create") || first.Is("alter")) && s.Count > 1 && (s[1].Is("proc") || s[1].Is("procedure"))) return ParseProcedure(s);
        if (first.Is("drop") && s.Count > 2 && (s[1].Is("proc") || s[1].Is("procedure"))) return new DropProcedure { Name = LastName(s, 2, out _) };
        // PRINT, USE and CREATE SCHEMA do nothing in this stub, whereas SQL Server sends the
        // printed message, switches the database and creates the schema.
        if (first.Is("print") || first.Is("use") || (first.Is("create") && s.Count > 1 && s[1].Is("schema"))) return new Ignored();
        return new Plain { Tokens = s };
    }

    /// <summary>
    /// The last part of a dotted name starting at position start, such as Procedure in
    /// dbo.Procedure or ..Procedure.
    /// </summary>
    public static string LastName(List<Token> s, int start, out int end)
    {
        end = start;
        string name = null;
        while (end < s.Count && (s[end].IsName || s[end].Is(".")))
        {
            if (s[end].IsName) name = s[end].Text;
            end++;
        }
        return name;
    }

    public static List<List<Token>> SplitCommas(List<Token> tokens)
    {
        var parts = new List<List<Token>> { new() };
        var depth = 0;
        foreach (var token in tokens)
        {
            if (token.Is("(")) depth++;
            if (token.Is(")")) depth--;
            if (depth == 0 && token.Is(",")) { parts.Add(new List<Token>()); continue; }
            parts[^1].Add(token);
        }
        return parts.Where(p => p.Count > 0).ToList();
    }

    private static Declare ParseDeclare(List<Token> s)
    {
        var node = new Declare();
        foreach (var part in SplitCommas(s.Skip(1).ToList()))
        {
            var equals = part.FindIndex(t => t.Is("="));
            var type = part.Skip(1).Take((equals < 0 ? part.Count : equals) - 1).Where(t => !t.Is("as"));
            node.Variables.Add((part[0].Text, string.Concat(type.Select(t => t.Text)), equals < 0 ? null : part.Skip(equals + 1).ToList()));
        }
        return node;
    }

    private static SelectAssign ParseSelectAssign(List<Token> s)
    {
        var depth = 0;
        var end = s.Count;
        for (var k = 1; k < s.Count; k++)
        {
            if (s[k].Is("(")) depth++;
            if (s[k].Is(")")) depth--;
            if (depth == 0 && (s[k].Is("from") || s[k].Is("where") || s[k].Is("order"))) { end = k; break; }
        }
        var node = new SelectAssign { Rest = s.Skip(end).ToList() };
        foreach (var item in SplitCommas(s.Skip(1).Take(end - 1).ToList()))
            node.Items.Add((item[0].Text, item.Skip(2).ToList()));
        return node;
    }

    private static Exec ParseExec(List<Token> s)
    {
        var node = new Exec();
        var k = 1;
        if (s.Count > 3 && s[1].Kind == TokenKind.Variable && s[2].Is("=")) { node.Result = s[1].Text; k = 3; }
        node.Procedure = LastName(s, k, out k);
        foreach (var part in SplitCommas(s.Skip(k).ToList()))
        {
            var output = part[^1].Is("output") || part[^1].Is("out");
            var value = output ? part.Take(part.Count - 1).ToList() : part;
            if (value.Count > 2 && value[0].Kind == TokenKind.Variable && value[1].Is("="))
                node.Arguments.Add((value[0].Text, value.Skip(2).ToList(), output));
            else
                node.Arguments.Add((null, value, output));
        }
        return node;
    }

    private static CreateProcedure ParseProcedure(List<Token> s)
    {
        var procedure = new Procedure { Name = LastName(s, 2, out var k) };
        var asIndex = s.FindIndex(k, t => t.Is("as"));
        var head = s.Skip(k).Take(asIndex - k).ToList();
        if (head.Count > 0 && head[0].Is("(")) head = head.Skip(1).Take(head.Count - 2).ToList();
        foreach (var part in SplitCommas(head))
        {
            var output = part.Any(t => t.Is("output") || t.Is("out"));
            var equals = part.FindIndex(t => t.Is("="));
            var typeEnd = equals >= 0 ? equals : part.FindIndex(1, t => t.Is("output") || t.Is("out") || t.Is("readonly"));
            if (typeEnd < 0) typeEnd = part.Count;
            var type = string.Concat(part.Skip(1).Take(typeEnd - 1).Where(t => !t.Is("as")).Select(t => t.Text));
            List<Token> value = null;
            if (equals >= 0) value = part.Skip(equals + 1).Where(t => !(t.Is("output") || t.Is("out") || t.Is("readonly"))).ToList();
            procedure.Parameters.Add((part[0].Text, type, value, output));
        }
        procedure.Body = s.Skip(asIndex + 1).ToList();
        return new CreateProcedure { Procedure = procedure };
    }
}

public sealed class SqlError : Exception
{
    public int Number;

    public SqlError(string message, int number = 50000) : base(message)
    {
        Number = number;
    }
}
