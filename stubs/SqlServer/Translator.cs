// Stand-in for SQL Server: the T-SQL of a plain statement turned into SQLite's.
namespace SqlServerStandIn;

public static class Translator
{
    private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    private static readonly HashSet<string> TableHints = new(StringComparer.OrdinalIgnoreCase) { "nolock", "readuncommitted", "rowlock", "updlock", "holdlock", "readpast", "tablock" };
    private static readonly Dictionary<string, (string Unit, int Times)> DateParts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["year"] = ("years", 1), ["yy"] = ("years", 1), ["yyyy"] = ("years", 1), ["month"] = ("months", 1), ["mm"] = ("months", 1), ["m"] = ("months", 1),
        ["week"] = ("days", 7), ["wk"] = ("days", 7), ["day"] = ("days", 1), ["dd"] = ("days", 1), ["d"] = ("days", 1),
        ["hour"] = ("hours", 1), ["hh"] = ("hours", 1), ["minute"] = ("minutes", 1), ["mi"] = ("minutes", 1), ["n"] = ("minutes", 1),
        ["second"] = ("seconds", 1), ["ss"] = ("seconds", 1), ["s"] = ("seconds", 1)
    };

    /// <summary>
    /// The SQLite text of the statement; the variables it reads stay as @name parameters.
    /// </summary>
    public static string Translate(List<Token> tokens, Session session)
    {
        return Token.Join(Limit(Rewrite(tokens, session)));
    }

    private static List<Token> Rewrite(List<Token> s, Session session)
    {
        var output = new List<Token>();
        for (var i = 0; i < s.Count; i++)
        {
            var t = s[i];
            Token Next(int k) => i + k < s.Count ? s[i + k] : new Token(TokenKind.Symbol, "");
            // Table hints are dropped, so none of the locking they ask of SQL Server takes place
            // here.
            if (t.Is("with") && Next(1).Is("(") && TableHints.Contains(Next(2).Text))
            {
                while (i < s.Count && !s[i].Is(")")) i++;
                continue;
            }
            if (t.IsName && Next(1).Is(".") || t.Is(".") && Next(1).Is("."))
            {
                i = Name(s, i, output, session) - 1;
                continue;
            }
            if (t.Kind == TokenKind.Word)
            {
                switch (t.Lower)
                {
                    case "isnull" when Next(1).Is("("): output.Add(Word("ifnull")); continue;
                    case "len" when Next(1).Is("("): output.Add(Word("length")); continue;
                    case "getdate" or "sysdatetime" when Next(1).Is("("):
                        output.Add(Word("(" + Now + ")"));
                        i += 2;
                        continue;
                    case "getutcdate" or "sysutcdatetime" when Next(1).Is("("):
                        output.Add(Word("(strftime('%Y-%m-%d %H:%M:%f','now'))"));
                        i += 2;
                        continue;
                    case "newid" when Next(1).Is("("):
                        // Gives 32 lowercase hex digits with no hyphens, where SQL Server's NEWID
                        // gives a uniqueidentifier.
                        output.Add(Word("lower(hex(randomblob(16)))"));
                        i += 2;
                        continue;
                    case "scope_identity" when Next(1).Is("("):
                        output.Add(Word("last_insert_rowid()"));
                        i += 2;
                        continue;
                    case "dateadd" when Next(1).Is("("):
                        var close = Close(s, i + 1);
                        var args = Parser.SplitCommas(s.GetRange(i + 2, close - i - 2));
                        var part = DateParts[args[0][0].Text];
                        output.Add(Word("strftime('%Y-%m-%d %H:%M:%f',"));
                        output.AddRange(Rewrite(args[2], session));
                        output.Add(Word(", ((" + Token.Join(Rewrite(args[1], session)) + ") * " + part.Times + ") || ' " + part.Unit + "')"));
                        i = close;
                        continue;
                    // The seed and increment are dropped, unlike in SQL Server; an int or bigint
                    // just before them becomes integer.
                    case "identity" when Next(1).Is("("):
                        if (output.Count > 0 && (output[^1].Is("int") || output[^1].Is("bigint"))) output[^1] = Word("integer");
                        i = Close(s, i + 1);
                        continue;
                    case "clustered" or "nonclustered":
                        continue;
                    case "tran" or "transaction":
                        continue;
                }
            }
            if (t.Is("(") && Next(1).Is("max") && Next(2).Is(")"))
            {
                i += 2;
                continue;
            }
            if (t.Kind == TokenKind.Variable && t.Text.StartsWith("@@"))
            {
                output.Add(t.Lower switch
                {
                    "@@trancount" => Word(session.InTransaction ? "1" : "0"),
                    "@@rowcount" => Word(session.Engine.RowCount.ToString()),
                    "@@identity" => Word("last_insert_rowid()"),
                    _ => throw new SqlError("Unknown system variable " + t.Text)
                });
                continue;
            }
            output.Add(t);
        }
        return output;
    }

    /// <summary>
    /// dbo.Table becomes Table; Catalog.dbo.Table reads another database, attached under its
    /// name; other schemas (gen) are attached databases of their own.
    /// </summary>
    private static int Name(List<Token> s, int i, List<Token> output, Session session)
    {
        var parts = new List<Token>();
        var expectName = true;
        while (i < s.Count && (s[i].Is(".") || (expectName && s[i].IsName)))
        {
            if (s[i].Is(".")) { if (expectName) parts.Add(null); expectName = true; }
            else { parts.Add(s[i]); expectName = false; }
            i++;
        }
        if (expectName) parts.Add(null);
        if (parts.Count == 3 && (parts[1] == null || parts[1].Is("dbo")))
        {
            if (parts[0] != null && !string.Equals(parts[0].Text, session.Catalog, StringComparison.OrdinalIgnoreCase))
            {
                output.Add(new Token(TokenKind.Ident, session.Attach(parts[0].Text)));
                output.Add(new Token(TokenKind.Symbol, "."));
            }
            output.Add(parts[2]);
            return i;
        }
        if (parts.Count == 2 && parts[0] != null && parts[0].Is("dbo"))
        {
            output.Add(parts[1]);
            return i;
        }
        for (var k = 0; k < parts.Count; k++)
        {
            if (k > 0) output.Add(new Token(TokenKind.Symbol, "."));
            if (parts[k] != null) output.Add(parts[k]);
        }
        return i;
    }

    /// <summary>
    /// select top N ... becomes select ... limit N, at the end of that select.
    /// </summary>
    private static List<Token> Limit(List<Token> s)
    {
        for (var i = 0; i < s.Count; i++)
        {
            if (!s[i].Is("top") || i == 0 || !(s[i - 1].Is("select") || s[i - 1].Is("distinct"))) continue;
            var countTokens = s[i + 1].Is("(") ? s.GetRange(i + 2, Close(s, i + 1) - i - 2) : s.GetRange(i + 1, 1);
            var removed = s[i + 1].Is("(") ? countTokens.Count + 3 : 2;
            s.RemoveRange(i, removed);
            var depth = 0;
            var end = i;
            for (; end < s.Count; end++)
            {
                if (s[end].Is("(")) depth++;
                if (s[end].Is(")") && --depth < 0) break;
                if (depth == 0 && (s[end].Is("union") || s[end].Is("except") || s[end].Is("intersect"))) break;
            }
            s.Insert(end, Word("limit " + Token.Join(countTokens)));
        }
        return s;
    }

    public static int Close(List<Token> s, int open)
    {
        var depth = 0;
        for (var i = open; i < s.Count; i++)
        {
            if (s[i].Is("(")) depth++;
            if (s[i].Is(")") && --depth == 0) return i;
        }
        throw new SqlError("Incorrect syntax: missing ')'.");
    }

    private static Token Word(string text) => new Token(TokenKind.Word, text);
}
