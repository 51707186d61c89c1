/*
 * Renders a ComplianceSchedule as one CSV string. It writes the preamble lines, then a blank line,
 * then the schedule heading and rows, followed by the penetrations, responsibility and evidence
 * sections in that order. Each of those three sections is written only when it has rows, and each
 * opens with a blank line and a title row. Every cell goes through Quote, so every field is
 * double-quoted and every record ends in CRLF.
 */
using System;
using System.Text;

namespace BWICCompliance.Export.Writers
{
    /// <summary>Writes the schedule as CSV – preamble, schedule rows, penetrations, responsibility, evidence.</summary>
    public static class CsvScheduleWriter
    {
        public static string Write(ComplianceSchedule schedule)
        {
            if (schedule == null) throw new ArgumentNullException(nameof(schedule));

            var text = new StringBuilder(4096);

            foreach (var line in schedule.Preamble())
                Row(text, line);

            text.AppendLine();
            // The heading row is written even when Rows is empty, so the main table always shows
            // its columns.
            Row(text, ScheduleRow.Headings);

            foreach (var row in schedule.Rows)
                Row(text, row.Cells());

            if (schedule.Penetrations.Count > 0)
            {
                text.AppendLine();
                Row(text, new[] { "PENETRATIONS TESTED" });
                Row(text, new[] { "Every element tested against an opening, including those ruled out. 'Counted' says whether it reached the opening's service count." });
                Row(text, PenetrationRow.Headings);

                foreach (var row in schedule.Penetrations)
                    Row(text, row.Cells());
            }

            if (schedule.Responsibility.Count > 0)
            {
                text.AppendLine();
                Row(text, new[] { "RESPONSIBILITY" });
                Row(text, new[] { "Only the openings reported as Outside Tested Scope, Review Required or Insufficient Data. The element ids belong to the model named beside them." });
                Row(text, ResponsibilityRow.Headings);

                foreach (var row in schedule.Responsibility)
                    Row(text, row.Cells());
            }

            if (schedule.Evidence.Count > 0)
            {
                text.AppendLine();
                Row(text, new[] { "EVIDENCE" });
                Row(text, EvidenceRow.Headings);

                foreach (var row in schedule.Evidence)
                    Row(text, row.Cells());
            }

            return text.ToString();
        }

        private static void Row(StringBuilder text, System.Collections.Generic.IReadOnlyList<string> cells)
        {
            for (var i = 0; i < cells.Count; i++)
            {
                // A comma goes before every cell but the first; an empty cell list yields only the
                // line ending.
                if (i > 0) text.Append(',');
                text.Append(Quote(cells[i]));
            }

            // The record terminator is fixed as CRLF rather than following the platform newline
            // that AppendLine uses.
            text.Append("\r\n");
        }

        private static string Quote(string value)
        {
            var v = value ?? string.Empty;
            // Null becomes an empty cell. The prefix is added before quoting, so -5 is written as
            // "'-5" and the apostrophe becomes part of the stored text.
            if (v.Length > 0 && IsFormulaOpener(v[0])) v = "'" + v;
            // Quoting every cell and doubling inner quotes keeps commas and line breaks inside a
            // value from splitting the record: a"b becomes "a""b".
            return "\"" + v.Replace("\"", "\"\"") + "\"";
        }

        // Cells are project data, and a spreadsheet executes one that opens with one of
        // these characters. The leading apostrophe is the standard neutralisation.
        private static bool IsFormulaOpener(char first)
            => first == '=' || first == '+' || first == '-' || first == '@' || first == '\t' || first == '\r';
    }
}
