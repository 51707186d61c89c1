using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The library, as a CSV export.
    ///
    /// The standing paragraph says what a row records: the documented scope of a
    /// system, not a statement of compliance.
    ///
    /// Each cell is prefixed against spreadsheet formula injection. A manufacturer
    /// name or a document reference is as much operator input as any other cell.
    /// </summary>
    public static class LibraryCsvWriter
    {
        public static string Write(
            IReadOnlyList<LibraryRow> rows,
            LibraryView view,
            string exportedBy,
            DateTimeOffset exportedUtc)
        {
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            var text = new StringBuilder(1024);

            text.Append("# BWIC Compliance — Tested Details Library export").Append('\n');
            // Header values pass through Escape as well. The name of whoever exported is operator
            // input just like the data cells.
            text.Append("# Exported by,").Append(Escape(exportedBy)).Append('\n');
            text.Append("# Exported (UTC),")
                .Append(exportedUtc.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))
                .Append('\n');
            // The view is optional. Without one, the "# View" line is left out rather than written
            // empty.
            if (view != null)
            {
                text.Append("# View,").Append(Escape(view.Describe())).Append('\n');
            }
            text.Append("# Note,").Append(Escape(
                "A row here describes the documented scope of a system. It is not a statement of compliance for any opening."))
                .Append('\n');

            Row(text,
                "Manufacturer",
                "System",
                "Title",
                "Product",
                "Host",
                "Fire rating",
                "Service",
                "Opening",
                "Evidence",
                "Status",
                "Revision",
                "Matchable",
                "Warnings");

            foreach (var row in rows)
            {
                Row(text,
                    row.Manufacturer,
                    row.SystemReference,
                    row.Title,
                    row.Products,
                    row.Host,
                    row.FireRating,
                    row.Service,
                    row.Opening,
                    row.Evidence,
                    row.Status,
                    row.Revision,
                    row.IsMatchable ? "yes" : ("no — " + (row.UnavailabilityReason ?? "reason not recorded")),
                    // One cell. Separating these with commas would read as extra
                    // columns and corrupt the header.
                    string.Join(" | ", row.Warnings));
            }

            return text.ToString();
        }

        private static void Row(StringBuilder text, params string[] fields)
        {
            for (var index = 0; index < fields.Length; index++)
            {
                if (index > 0) text.Append(',');
                text.Append(Escape(fields[index]));
            }
            text.Append('\n');
        }

        private static string Escape(string field)
        {
            var value = field ?? string.Empty;
            // Only the first character can start a formula. For example, "=SUM(A1)" becomes
            // "'=SUM(A1)", while "A=B" is left as it is.
            if (value.Length > 0 && IsFormulaOpener(value[0]))
            {
                value = "'" + value;
            }

            // Every field is quoted and each inner quote is doubled, so commas and quotes inside
            // values stay within one cell. For example, He said "x" becomes "He said ""x""".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        public static bool IsFormulaOpener(char first)
        {
            // Leading tab and carriage return are included along with =, +, - and @. This means
            // negative numbers such as -5 are exported as '-5.
            return first == '=' || first == '+' || first == '-' || first == '@' || first == '\t' || first == '\r';
        }
    }
}
