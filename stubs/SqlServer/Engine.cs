// Stand-in for SQL Server: runs a batch statement by statement over SQLite, with the batch's
// variables as parameters, and writes its results as TDS tokens.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class Variable
{
    public SqlType Type;
    public object Value;

    public void Assign(object value) => Value = Engine.Coerce(value, Type);
}

public sealed class Scope : Dictionary<string, Variable>
{
    public Scope() : base(StringComparer.OrdinalIgnoreCase) { }
}

public sealed class ReturnSignal : Exception
{
    public int Value;
}

public sealed class Engine
{
    private const byte DoneToken = 0xFD, DoneInProc = 0xFF;
    private readonly Session session;
    public bool InProc;
    private bool formatOnly;
    public long RowCount;

    public Engine(Session session)
    {
        this.session = session;
    }

    private TdsWriter Out => session.Out;

    public void Run(Block block, Scope scope) => Execute(block, scope);

    private void Execute(Node node, Scope scope)
    {
        switch (node)
        {
            case Block block:
                foreach (var child in block.Body) Execute(child, scope);
                break;
            case Plain plain:
                RunStatement(plain.Tokens, scope);
                break;
            case FormatOnly format:
                formatOnly = format.On;
                break;
            case Declare declare:
                foreach (var (name, type, value) in declare.Variables)
                {
                    scope[name] = new Variable { Type = SqlType.FromName(type) };
                    if (value != null) scope[name].Assign(Evaluate(value, scope));
                }
                break;
            case SetVariable set:
                var expression = set.Operator == "=" ? set.Value
                    : new List<Token> { new(TokenKind.Variable, set.Name), new(TokenKind.Symbol, set.Operator.Substring(0, 1)), new(TokenKind.Symbol, "(") }
                        .Concat(set.Value).Append(new Token(TokenKind.Symbol, ")")).ToList();
                Find(scope, set.Name).Assign(Evaluate(expression, scope));
                break;
            case SelectAssign select:
                var query = new List<Token> { new(TokenKind.Word, "select") };
                for (var k = 0; k < select.Items.Count; k++)
                {
                    if (k > 0) query.Add(new Token(TokenKind.Symbol, ","));
                    query.AddRange(select.Items[k].Value);
                }
                foreach (var row in Query(query.Concat(select.Rest).ToList(), scope).Rows)
                    for (var k = 0; k < select.Items.Count; k++) Find(scope, select.Items[k].Name).Assign(row[k]);
                break;
            case While loop:
                while (Condition(loop.Condition, scope)) Execute(loop.Body, scope);
                break;
            case If branch:
                if (Condition(branch.Condition, scope)) Execute(branch.Then, scope);
                else if (branch.Else != null) Execute(branch.Else, scope);
                break;
            case Return ret:
                throw new ReturnSignal { Value = ret.Value.Count == 0 ? 0 : Convert.ToInt32(Evaluate(ret.Value, scope)) };
            case Exec exec:
                RunExec(exec, scope);
                break;
            case CreateProcedure create:
                // Procedures live only in this process's memory, kept per catalog. A CREATE over
                // an existing name replaces that procedure here, whereas SQL Server stores the
                // procedure in the database and fails the CREATE with an error.
                session.Databases.Procedures(session.Catalog)[create.Procedure.Name.ToLowerInvariant()] = create.Procedure;
                Done(0, -1);
                break;
            case InsertBulk bulk:
                session.BulkTable = bulk.Table;
                Done(0, -1);
                break;
            case DropProcedure drop:
                // Dropping a procedure that does not exist succeeds quietly in this stub, unlike
                // SQL Server, which raises an error.
                session.Databases.Procedures(session.Catalog).TryRemove(drop.Name.ToLowerInvariant(), out _);
                Done(0, -1);
                break;
        }
    }

    private static Variable Find(Scope scope, string name) =>
        scope.TryGetValue(name, out var variable) ? variable : throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);

    private void RunExec(Exec exec, Scope scope)
    {
        var arguments = exec.Arguments.Select(a => (a.Name, Value: Evaluate(a.Value, scope))).ToList();
        if (string.Equals(exec.Procedure, "sp_tablecollations_100", StringComparison.OrdinalIgnoreCase))
        {
            session.TableCollations(Engine.ToText(arguments[0].Value));
            return;
        }
        var (returned, procedureScope, procedure) = Call(exec.Procedure, arguments);
        for (var k = 0; k < exec.Arguments.Count; k++)
        {
            if (!exec.Arguments[k].Output) continue;
            var parameter = exec.Arguments[k].Name ?? procedure.Parameters[k].Name;
            Find(scope, exec.Arguments[k].Value[0].Text).Assign(procedureScope[parameter].Value);
        }
        if (exec.Result != null) Find(scope, exec.Result).Assign((long)returned);
    }

    /// <summary>
    /// Runs a stored procedure with arguments by name or by position, defaults for the rest.
    /// </summary>
    public (int Returned, Scope Scope, Procedure Procedure) Call(string name, List<(string Name, object Value)> arguments)
    {
        if (!session.Databases.Procedures(session.Catalog).TryGetValue(name.ToLowerInvariant(), out var procedure))
            throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
        var scope = new Scope();
        for (var k = 0; k < procedure.Parameters.Count; k++)
        {
            var parameter = procedure.Parameters[k];
            var variable = scope[parameter.Name] = new Variable { Type = SqlType.FromName(parameter.Type) };
            var byName = arguments.FindIndex(a => string.Equals(a.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));
            if (byName >= 0) variable.Assign(arguments[byName].Value);
            else if (k < arguments.Count && arguments[k].Name == null) variable.Assign(arguments[k].Value);
            else if (parameter.Default != null) variable.Assign(Evaluate(parameter.Default, scope));
            else throw new SqlError("Procedure or function '" + name + "' expects parameter '" + parameter.Name + "', which was not supplied.", 201);
        }
        var wasInProc = InProc;
        InProc = true;
        try
        {
            Execute(Parser.Parse(Token.Join(procedure.Body)), scope);
            return (0, scope, procedure);
        }
        catch (ReturnSignal signal)
        {
            return (signal.Value, scope, procedure);
        }
        finally
        {
            InProc = wasInProc;
        }
    }

    private bool Condition(List<Token> condition, Scope scope)
    {
        var query = new List<Token> { new(TokenKind.Word, "select case when") };
        query.AddRange(condition);
        query.Add(new Token(TokenKind.Word, "then 1 else 0 end"));
        return Convert.ToInt64(Query(query, scope).Rows[0][0]) == 1;
    }

    private object Evaluate(List<Token> expression, Scope scope)
    {
        if (expression.Count == 1 && expression[0].Kind == TokenKind.Variable && !expression[0].Text.StartsWith("@@"))
            return Find(scope, expression[0].Text).Value;
        var query = new List<Token> { new(TokenKind.Word, "select") };
        query.AddRange(expression);
        var value = Query(query, scope).Rows[0][0];
        return value is DBNull ? null : value;
    }

    public sealed class Result
    {
        public List<string> Names = new();
        public List<string> Declared = new();
        public List<object[]> Rows = new();
        public int Affected = -1;
    }

    /// <summary>
    /// Runs one plain statement over SQLite and returns its rows, if it has any.
    /// </summary>
    public Result Query(List<Token> tokens, Scope scope)
    {
        var sql = Translator.Translate(tokens, session);
        using var command = session.Database.CreateCommand();
        command.CommandText = sql;
        command.Transaction = session.Transaction;
        foreach (var name in tokens.Where(t => t.Kind == TokenKind.Variable && !t.Text.StartsWith("@@")).Select(t => t.Text).Distinct())
            command.Parameters.AddWithValue(name, ToSqlite(Find(scope, name).Value));
        var result = new Result();
        try
        {
            using var reader = command.ExecuteReader();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                result.Names.Add(reader.GetName(i));
                string declared;
                try { declared = reader.GetDataTypeName(i).Trim(); } catch (InvalidOperationException) { declared = null; }
                // The reader drops a decimal's precision and scale; the table's column keeps them.
                if (declared is "decimal" or "numeric")
                {
                    var origin = reader.GetSchemaTable().Rows[i];
                    if (origin["BaseTableName"] is string table && table.Length > 0)
                        declared = session.DeclaredType(table, (string)origin["BaseColumnName"], origin["BaseCatalogName"] as string) ?? declared;
                }
                result.Declared.Add(declared);
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                result.Rows.Add(row);
            }
            result.Affected = reader.RecordsAffected;
        }
        catch (SqliteException e)
        {
            throw new SqlError(e.Message.Replace("SQLite Error " + e.SqliteErrorCode + ": ", "") + " [" + sql + "]");
        }
        return result;
    }

    private void RunStatement(List<Token> tokens, Scope scope)
    {
        var result = Query(tokens, scope);
        if (result.Names.Count == 0)
        {
            RowCount = Math.Max(result.Affected, 0);
            Done(0, result.Affected);
            return;
        }
        if (formatOnly) result.Rows.Clear();
        var types = new List<SqlType>();
        for (var i = 0; i < result.Names.Count; i++)
        {
            var declared = result.Declared[i];
            var type = declared is "INTEGER" or "REAL" or "TEXT" or "BLOB" or null ? null : SqlType.FromName(declared);
            var values = result.Rows.Select(r => r[i]);
            if (type == null || (type.IsInteger && type.Length == 4 && SqlType.FromValues(values) == SqlType.BigInt)) type = SqlType.FromValues(values);
            // A decimal without its declared scale takes that of its values.
            if (type.Tds == SqlType.DecimalN && declared?.Contains(',') != true)
                type = SqlType.Of(SqlType.DecimalN, 17, (byte)values.Select(v => ToText(v).Split('.').Skip(1).FirstOrDefault()?.Length ?? 0).DefaultIfEmpty(0).Max());
            types.Add(type);
        }
        WriteRows(result.Names, types, result.Rows);
        RowCount = result.Rows.Count;
        Done(0xC1, result.Rows.Count);
    }

    public void WriteRows(List<string> names, List<SqlType> types, List<object[]> rows)
    {
        Out.Byte(0x81).UShort(names.Count);
        for (var i = 0; i < names.Count; i++)
        {
            // Every column gets the same fixed flags, unlike SQL Server, which sets them from each
            // column's nullability and other properties.
            Out.Int(0).UShort(0x0009);
            types[i].WriteInfo(Out);
            Out.BVarChar(names[i]);
        }
        foreach (var row in rows)
        {
            Out.Byte(0xD1);
            for (var i = 0; i < names.Count; i++) types[i].WriteValue(Out, row[i]);
        }
    }

    public void Done(int command, long count)
    {
        var status = 0x01 | (count >= 0 ? 0x10 : 0);
        Out.Done(InProc ? DoneInProc : DoneToken, status, command, Math.Max(count, 0));
    }

    /// <summary>
    /// A decimal is handed to SQLite as a double, so it can lose digits that SQL Server's exact
    /// decimal keeps.
    /// </summary>
    public static object ToSqlite(object value) => value switch
    {
        null => DBNull.Value,
        bool b => b ? 1L : 0L,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        decimal m => (double)m,
        byte or short or int => Convert.ToInt64(value),
        _ => value
    };

    public static object Coerce(object value, SqlType type)
    {
        if (value == null || value is DBNull) return null;
        if (type == null) return value;
        switch (type.Tds)
        {
            case SqlType.IntN: return value is string s ? long.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case SqlType.BitN: return ToBool(value) ? 1L : 0L;
            case SqlType.FltN: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            case SqlType.DecimalN: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            case SqlType.DateTimeN: return ToDateTime(value);
            case SqlType.VarBinary: return value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(ToText(value));
            default: return type.IsText ? ToText(value) : value;
        }
    }

    public static bool ToBool(object value) => value switch
    {
        bool b => b,
        string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase),
        _ => Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0
    };

    public static DateTime ToDateTime(object value) => value switch
    {
        DateTime d => d,
        string s => DateTime.Parse(s, CultureInfo.InvariantCulture),
        _ => new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(value, CultureInfo.InvariantCulture))
    };

    public static string ToText(object value) => value switch
    {
        string s => s,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };
}
