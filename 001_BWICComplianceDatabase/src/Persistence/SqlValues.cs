/*
 * Converts between domain values and the values SQLite columns hold. The Bind helpers add one
 * named parameter to a DbCommand. They map null to DBNull, bools to 1 or 0 as longs, and
 * timestamps to invariant-culture text in TimestampFormat. The reader helpers turn the column at
 * an ordinal back into strings, numbers, bools and DateTimeOffset values, and each helper picks
 * what NULL becomes. Timestamps written by BindTime are read back by OptionalTime, which first
 * parses that same format exactly.
 */
using System;
using System.Data.Common;
using System.Globalization;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>
    /// The conversions between domain values and the column types SQLite stores.
    /// </summary>
    internal static class SqlValues
    {
        /// <summary>
        /// ISO-8601 style timestamp with the UTC offset.
        /// </summary>
        public const string TimestampFormat = "yyyy'-'MM'-'dd HH':'mm':'ss'.'FFFFFFFzzz";

        public static void Bind(DbCommand command, string name, object? value)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // DBNull.Value is the ADO.NET value for SQL NULL, so passing null stores NULL in the
            // column.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public static void BindBool(DbCommand command, string name, bool value)
        {
            // SQLite has no boolean type, so the flag is stored as an INTEGER and read back by
            // Bool.
            Bind(command, name, value ? 1L : 0L);
        }

        public static void BindTime(DbCommand command, string name, DateTimeOffset value)
        {
            Bind(command, name, Text(value));
        }

        public static void BindTime(DbCommand command, string name, DateTimeOffset? value)
        {
            // An absent timestamp becomes NULL rather than empty text, which OptionalTime reads
            // back as null.
            Bind(command, name, value.HasValue ? Text(value.Value) : null);
        }

        public static string Text(DateTimeOffset value)
        {
            return value.ToString(TimestampFormat, CultureInfo.InvariantCulture);
        }

        public static string String(DbDataReader reader, int ordinal)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // NULL and empty text both read as an empty string; use OptionalString when the two
            // must be told apart.
            return reader.IsDBNull(ordinal) ? string.Empty : reader.GetString(ordinal);
        }

        public static string? OptionalString(DbDataReader reader, int ordinal)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }

        public static double? OptionalDouble(DbDataReader reader, int ordinal)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Convert accepts whatever numeric or string type the provider returns for the column,
            // parsing text with the invariant culture.
            return reader.IsDBNull(ordinal)
                ? (double?)null
                : Convert.ToDouble(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public static int Int(DbDataReader reader, int ordinal)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // NULL reads as 0, and a stored value outside the Int32 range makes Convert throw
            // OverflowException.
            return reader.IsDBNull(ordinal)
                ? 0
                : Convert.ToInt32(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public static int? OptionalInt(DbDataReader reader, int ordinal)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            return reader.IsDBNull(ordinal)
                ? (int?)null
                : Convert.ToInt32(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public static bool Bool(DbDataReader reader, int ordinal)
        {
            // Any non-zero value counts as true, so a stored 2 reads as true.
            return Int(reader, ordinal) != 0;
        }

        public static DateTimeOffset Time(DbDataReader reader, int ordinal)
        {
            // NULL, blank or unparseable text all yield default(DateTimeOffset), which is MinValue
            // with a zero offset.
            return OptionalTime(reader, ordinal) ?? default;
        }

        public static DateTimeOffset? OptionalTime(DbDataReader reader, int ordinal)
        {
            var text = OptionalString(reader, ordinal);
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Text written by BindTime matches this format exactly.
            if (DateTimeOffset.TryParseExact(text, TimestampFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var exact))
            {
                return exact;
            }

            // Fallback for text in another format: a value without an offset is taken as UTC, and
            // the result is adjusted to offset zero.
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var loose))
            {
                return loose;
            }

            // Unparseable text yields null rather than an exception.
            return null;
        }
    }
}
