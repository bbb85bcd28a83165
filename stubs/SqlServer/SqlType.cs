// Stand-in for SQL Server: TDS data types, as parameters arrive and as results and output values
// are sent back.
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public sealed class SqlType
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, DecimalN = 0x6A, NumericN = 0x6C,
        Guid = 0x24, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
        VarChar = 0xA7, Char = 0xAF, NVarChar = 0xE7, NChar = 0xEF, VarBinary = 0xA5, Binary = 0xAD;
    private const ushort Plp = 0xFFFF;
    private static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    public byte Tds;
    public int Length;
    public byte Precision, Scale;
    public byte[] Collation;

    public static SqlType Of(byte tds, int length = 0, byte scale = 0) => new SqlType { Tds = tds, Length = length, Precision = 38, Scale = scale, Collation = DefaultCollation };
    public static readonly SqlType Int = Of(IntN, 4), BigInt = Of(IntN, 8), Float = Of(FltN, 8), Text = Of(NVarChar, Plp), Bytes = Of(VarBinary, Plp);

    /// <summary>
    /// The type of a column or variable declared with this T-SQL type name, or null for a name
    /// it does not know.
    /// </summary>
    public static SqlType FromName(string declared)
    {
        if (string.IsNullOrEmpty(declared)) return null;
        // The size or precision in the first parenthesis is matched but never used, so varchar(10)
        // comes back as Unicode text of max length and decimal(10,2) as a precision-38 decimal of
        // scale 2, where SQL Server keeps the declared size.
        var match = Regex.Match(declared.ToLowerInvariant(), @"^\s*([a-z0-9_ ]+?)\s*(\(\s*(\w+)\s*(,\s*(\d+)\s*)?\))?\s*$");
        if (!match.Success) return null;
        byte scale = match.Groups[5].Success ? byte.Parse(match.Groups[5].Value) : (byte)0;
        switch (match.Groups[1].Value)
        {
            case "int": case "integer": return Int;
            case "smallint": return Of(IntN, 2);
            case "tinyint": return Of(IntN, 1);
            case "bigint": return BigInt;
            case "bit": case "boolean": return Of(BitN, 1);
            // real gets the 8-byte float here, while SQL Server's real is 4 bytes.
            case "float": case "real": case "double": return Float;
            case "decimal": case "numeric": return Of(DecimalN, 17, scale);
            // money and smallmoney are given as decimals of scale 4 rather than as SQL Server's
            // money types.
            case "money": case "smallmoney": return Of(DecimalN, 17, 4);
            // smalldatetime, datetime2 and date all become the 8-byte datetime type here, where
            // SQL Server gives each its own type and range.
            case "datetime": case "smalldatetime": case "datetime2": case "date": return Of(DateTimeN, 8);
            case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext":
            // char, varchar, uniqueidentifier and xml all come back as max-length Unicode text,
            // not as SQL Server's own types for them.
            case "sysname": case "uniqueidentifier": case "xml": return Text;
            case "binary": case "varbinary": case "image": case "blob": return Bytes;
            default: return null;
        }
    }

    /// <summary>
    /// The type of an expression's values as SQLite gives them: integers, reals, text or bytes.
    /// </summary>
    public static SqlType FromValues(IEnumerable<object> values)
    {
        var present = values.Where(v => v != null && v != DBNull.Value).ToList();
        if (present.Count == 0) return Int;
        if (present.All(v => v is long || v is int || v is short || v is byte || v is bool))
            return present.All(v => Convert.ToInt64(v) is >= int.MinValue and <= int.MaxValue) ? Int : BigInt;
        if (present.All(v => v is double || v is long)) return Float;
        if (present.All(v => v is byte[])) return Bytes;
        return Text;
    }

    public bool IsText => Tds is VarChar or Char or NVarChar or NChar;
    public bool IsInteger => Tds is IntN or 0x30 or 0x34 or 0x38 or 0x7F;

    public static SqlType Read(TdsReader r)
    {
        var type = new SqlType { Tds = r.Byte() };
        switch (type.Tds)
        {
            case 0x30: type.Tds = IntN; type.Length = 1; break;
            case 0x34: type.Tds = IntN; type.Length = 2; break;
            case 0x38: type.Tds = IntN; type.Length = 4; break;
            case 0x7F: type.Tds = IntN; type.Length = 8; break;
            case 0x32: type.Tds = BitN; type.Length = 1; break;
            case 0x3B: type.Tds = FltN; type.Length = 4; break;
            case 0x3E: type.Tds = FltN; type.Length = 8; break;
            case 0x3D: type.Tds = DateTimeN; type.Length = 8; break;
            case 0x3C: type.Tds = MoneyN; type.Length = 8; break;
            case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case Guid:
                type.Length = r.Byte(); break;
            case DecimalN: case NumericN:
                type.Length = r.Byte(); type.Precision = r.Byte(); type.Scale = r.Byte(); break;
            case DateN: break;
            case TimeN: case DateTime2N: case DateTimeOffsetN:
                type.Scale = r.Byte(); break;
            case VarChar: case Char: case NVarChar: case NChar:
                type.Length = r.UShort(); type.Collation = r.Bytes(5); break;
            case VarBinary: case Binary:
                type.Length = r.UShort(); break;
            default:
                throw new NotSupportedException("TDS type 0x" + type.Tds.ToString("X2") + " is not supported");
        }
        return type;
    }

    /// <summary>
    /// Reads a value as long, double, decimal, DateTime, string, byte[] or null.
    /// </summary>
    public object ReadValue(TdsReader r)
    {
        if (Tds is VarChar or Char or NVarChar or NChar or VarBinary or Binary)
        {
            byte[] bytes;
            if (Length == Plp)
            {
                var total = r.ULong();
                if (total == ulong.MaxValue) return null;
                var data = new MemoryStream();
                for (var chunk = r.UInt(); chunk != 0; chunk = r.UInt()) data.Write(r.Bytes((int)chunk));
                bytes = data.ToArray();
            }
            else
            {
                var length = r.UShort();
                if (length == 0xFFFF) return null;
                bytes = r.Bytes(length);
            }
            if (Tds is NVarChar or NChar) return Encoding.Unicode.GetString(bytes);
            if (Tds is VarChar or Char) return Encoding.Latin1.GetString(bytes);
            return bytes;
        }

        int size = r.Byte();
        if (size == 0) return null;
        var value = r.Bytes(size);
        switch (Tds)
        {
            case IntN: return size == 1 ? value[0] : size == 2 ? BitConverter.ToInt16(value) : size == 4 ? (long)BitConverter.ToInt32(value) : BitConverter.ToInt64(value);
            case BitN: return value[0] != 0 ? 1L : 0L;
            case FltN: return size == 4 ? (double)BitConverter.ToSingle(value) : BitConverter.ToDouble(value);
            case MoneyN: return (size == 4 ? BitConverter.ToInt32(value) : ((long)BitConverter.ToInt32(value) << 32) | BitConverter.ToUInt32(value, 4)) / 10000m;
            case DateTimeN:
                return size == 4
                    ? SqlEpoch.AddDays(BitConverter.ToUInt16(value)).AddMinutes(BitConverter.ToUInt16(value, 2))
                    : SqlEpoch.AddDays(BitConverter.ToInt32(value)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(value, 4) * 10 / 3.0));
            case DecimalN: case NumericN:
                var magnitude = new BigInteger(value.AsSpan(1), isUnsigned: true);
                var number = (decimal)magnitude / (decimal)BigInteger.Pow(10, Scale);
                return value[0] == 1 ? number : -number;
            case Guid: return new Guid(value).ToString();
            case DateN: return DateTime.MinValue.AddDays(value[0] | value[1] << 8 | value[2] << 16);
            case TimeN: return DateTime.MinValue.Add(Time(value, value.Length));
            case DateTime2N:
                var days = value[^3] | value[^2] << 8 | value[^1] << 16;
                return DateTime.MinValue.AddDays(days).Add(Time(value, value.Length - 3));
            case DateTimeOffsetN:
                var utcDays = value[^5] | value[^4] << 8 | value[^3] << 16;
                // The offset is added to the UTC time and then dropped, so the caller gets local
                // wall-clock time with no offset, where SQL Server keeps both.
                return DateTime.MinValue.AddDays(utcDays).Add(Time(value, value.Length - 5)).AddMinutes(BitConverter.ToInt16(value, value.Length - 2));
        }
        throw new NotSupportedException("TDS type 0x" + Tds.ToString("X2"));
    }

    private TimeSpan Time(byte[] value, int count)
    {
        long units = 0;
        for (var i = count - 1; i >= 0; i--) units = units << 8 | value[i];
        return TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - Scale));
    }

    public void WriteInfo(TdsWriter w)
    {
        w.Byte(Tds);
        switch (Tds)
        {
            case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case Guid: w.Byte((byte)Length); break;
            // Length 17 and precision 38 are sent for every decimal, where SQL Server sends the
            // declared precision and the length that goes with it.
            case DecimalN: case NumericN: w.Byte(17).Byte(38).Byte(Scale); break;
            case DateN: break;
            case TimeN: case DateTime2N: case DateTimeOffsetN: w.Byte(Scale); break;
            case VarChar: case Char: case NVarChar: case NChar: w.UShort(Length).Bytes(Collation ?? DefaultCollation); break;
            case VarBinary: case Binary: w.UShort(Length); break;
        }
    }

    public void WriteValue(TdsWriter w, object value)
    {
        if (value is DBNull) value = null;
        if (Tds is VarChar or Char or NVarChar or NChar or VarBinary or Binary)
        {
            var bytes = value == null ? null
                : Tds is VarBinary or Binary ? value as byte[] ?? Encoding.UTF8.GetBytes(Engine.ToText(value))
                : Tds is NVarChar or NChar ? Encoding.Unicode.GetBytes(Engine.ToText(value)) : Encoding.Latin1.GetBytes(Engine.ToText(value));
            if (Length == Plp)
            {
                if (bytes == null) { w.Long(-1); return; }
                w.Long(bytes.Length);
                if (bytes.Length > 0) w.Int(bytes.Length).Bytes(bytes);
                w.Int(0);
            }
            else if (bytes == null) w.UShort(0xFFFF);
            else w.UShort(bytes.Length).Bytes(bytes);
            return;
        }
        if (value == null) { w.Byte(0); return; }
        switch (Tds)
        {
            case IntN:
                var integer = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                w.Byte((byte)Length);
                if (Length == 1) w.Byte((byte)integer); else if (Length == 2) w.UShort((short)integer); else if (Length == 4) w.Int((int)integer); else w.Long(integer);
                return;
            case BitN: w.Byte(1).Byte((byte)(Engine.ToBool(value) ? 1 : 0)); return;
            case FltN:
                var real = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (Length == 4) w.Byte(4).Bytes(BitConverter.GetBytes((float)real)); else w.Byte(8).Bytes(BitConverter.GetBytes(real));
                return;
            case MoneyN:
                var money = (long)(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 10000);
                if (Length == 4) w.Byte(4).Int((int)money); else w.Byte(8).Int((int)(money >> 32)).Int((int)money);
                return;
            case DecimalN: case NumericN:
                var number = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), Scale);
                var scaled = BigInteger.Abs(new BigInteger(number * (decimal)BigInteger.Pow(10, Scale)));
                var magnitude = new byte[16];
                scaled.TryWriteBytes(magnitude, out _, isUnsigned: true);
                w.Byte(17).Byte((byte)(number >= 0 ? 1 : 0)).Bytes(magnitude);
                return;
            case DateTimeN:
                var date = Engine.ToDateTime(value);
                w.Byte(8).Int((date.Date - SqlEpoch).Days).Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                return;
            case Guid: w.Byte(16).Bytes(System.Guid.Parse(Engine.ToText(value)).ToByteArray()); return;
            case DateN:
                var day = (Engine.ToDateTime(value) - DateTime.MinValue).Days;
                w.Byte(3).Byte((byte)day).Byte((byte)(day >> 8)).Byte((byte)(day >> 16));
                return;
            case TimeN: case DateTime2N: case DateTimeOffsetN:
                var moment = Engine.ToDateTime(value);
                var timeBytes = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                var units = moment.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - Scale);
                var dayCount = (moment.Date - DateTime.MinValue).Days;
                var length = timeBytes + (Tds == TimeN ? 0 : 3) + (Tds == DateTimeOffsetN ? 2 : 0);
                w.Byte((byte)length);
                for (var i = 0; i < timeBytes; i++) w.Byte((byte)(units >> (8 * i)));
                if (Tds != TimeN) w.Byte((byte)dayCount).Byte((byte)(dayCount >> 8)).Byte((byte)(dayCount >> 16));
                // The offset is always sent as zero, so the local time in the value goes out as if
                // it were UTC, where SQL Server sends the stored offset.
                if (Tds == DateTimeOffsetN) w.UShort(0);
                return;
        }
    }
}
