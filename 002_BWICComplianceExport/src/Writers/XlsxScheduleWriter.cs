using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BWICCompliance.Export.Writers
{
    /// <summary>
    /// Writes the schedule as an Excel workbook: the schedule, the data-quality sheet (with the
    /// penetrations tested), the responsibility attachment when there is one, and the evidence
    /// appendix – the CSV's sections in the CSV's order, one sheet each. Every sheet opens with
    /// the preamble, so each carries the ruleset and library versions on its own.
    /// </summary>
    public static class XlsxScheduleWriter
    {
        private const uint Plain = 0;
        private const uint Bold = 1;

        /// <summary>
        /// The workbook is built in memory and written to <paramref name="path"/> in one go,
        /// replacing any file there. A file that cannot be written throws the IOException or
        /// UnauthorizedAccessException of the file system.
        /// </summary>
        public static void Write(ComplianceSchedule schedule, string path)
        {
            // A null schedule throws at once instead of producing an empty workbook.
            if (schedule == null) throw new ArgumentNullException(nameof(schedule));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("A file path is required.", nameof(path));

            using (var buffer = new MemoryStream())
            {
                using (var document = SpreadsheetDocument.Create(buffer, SpreadsheetDocumentType.Workbook))
                {
                    var workbook = document.AddWorkbookPart();
                    workbook.Workbook = new Workbook();
                    workbook.AddNewPart<WorkbookStylesPart>().Stylesheet = Styles();
                    var sheets = workbook.Workbook.AppendChild(new Sheets());

                    AddSheet(workbook, sheets, "Schedule", ScheduleSheet(schedule));
                    AddSheet(workbook, sheets, "Data quality", DataQualitySheet(schedule));

                    // As in the CSV, the attachment is left out when no opening is in question,
                    // rather than a sheet carrying a heading over nothing.
                    if (schedule.Responsibility.Count > 0)
                        AddSheet(workbook, sheets, "Responsibility", ResponsibilitySheet(schedule));

                    // The evidence appendix is always written: the ribbon promises it, and an empty
                    // one says in words that no match cites a document.
                    AddSheet(workbook, sheets, "Evidence", EvidenceSheet(schedule));

                    workbook.Workbook.Save();
                }

                // Nothing touches the file until the whole workbook exists, so a failure while
                // building leaves an earlier file as it was.
                File.WriteAllBytes(path, buffer.ToArray());
            }
        }

        // ---- the sheets -----------------------------------------------

        private static List<Line> ScheduleSheet(ComplianceSchedule schedule)
        {
            var lines = Preamble(schedule);
            lines.Add(Line.Blank);
            // The heading is always written, even when there are no rows, so the columns are
            // stated in every export.
            lines.Add(new Line(ScheduleRow.Headings, Bold));
            foreach (var row in schedule.Rows)
                lines.Add(new Line(row.Cells(), Plain));
            return lines;
        }

        private static List<Line> DataQualitySheet(ComplianceSchedule schedule)
        {
            var lines = Preamble(schedule);
            lines.Add(Line.Blank);
            lines.Add(new Line(new[] { "DATA QUALITY" }, Bold));
            lines.Add(new Line(new[] { "What the figures rest on, and every row whose model data a person has to check before it is relied on." }, Plain));

            var questioned = new List<ScheduleRow>();
            var openings = new HashSet<string>(StringComparer.Ordinal);
            foreach (var row in schedule.Rows)
            {
                if (row.DataQuality.Length == 0) continue;
                questioned.Add(row);
                openings.Add(row.OpeningId);
            }

            lines.Add(new Line(new[] { "Openings in this schedule", Count(schedule.ResultCount) }, Plain));
            lines.Add(new Line(new[] { "Openings with a data-quality note", Count(openings.Count) }, Plain));
            lines.Add(new Line(new[] { "Openings in the run that re-used the outcome of an identical configuration", Count(schedule.Context.ReusedCount) }, Plain));

            lines.Add(Line.Blank);
            lines.Add(new Line(QualityHeadings, Bold));
            foreach (var row in questioned)
                lines.Add(new Line(new[] { row.OpeningMark, row.OpeningId, row.ElementIds, row.Status, row.DataQuality }, Plain));
            if (questioned.Count == 0)
                lines.Add(new Line(new[] { "No row of this schedule rests on model data that is in question." }, Plain));

            // The elements tested are written when the schedule carries them; a condensed one
            // does not.
            if (schedule.Penetrations.Count > 0)
            {
                lines.Add(Line.Blank);
                lines.Add(new Line(new[] { "PENETRATIONS TESTED" }, Bold));
                lines.Add(new Line(new[] { "Every element tested against an opening, including those ruled out. 'Counted' says whether it reached the opening's service count." }, Plain));
                lines.Add(new Line(PenetrationRow.Headings, Bold));
                foreach (var row in schedule.Penetrations)
                    lines.Add(new Line(row.Cells(), Plain));
            }

            return lines;
        }

        private static List<Line> ResponsibilitySheet(ComplianceSchedule schedule)
        {
            var lines = Preamble(schedule);
            lines.Add(Line.Blank);
            lines.Add(new Line(new[] { "RESPONSIBILITY" }, Bold));
            lines.Add(new Line(new[] { "Only the openings reported as Outside Tested Scope, Review Required or Insufficient Data. The element ids belong to the model named beside them." }, Plain));
            lines.Add(new Line(ResponsibilityRow.Headings, Bold));
            foreach (var row in schedule.Responsibility)
                lines.Add(new Line(row.Cells(), Plain));
            return lines;
        }

        private static List<Line> EvidenceSheet(ComplianceSchedule schedule)
        {
            var lines = Preamble(schedule);
            lines.Add(Line.Blank);
            lines.Add(new Line(new[] { "EVIDENCE" }, Bold));
            lines.Add(new Line(EvidenceRow.Headings, Bold));
            foreach (var row in schedule.Evidence)
                lines.Add(new Line(row.Cells(), Plain));
            if (schedule.Evidence.Count == 0)
                lines.Add(new Line(new[] { "No tested system in this schedule covers an opening, so no evidence document is cited." }, Plain));
            return lines;
        }

        /// <summary>The schedule's preamble, its title in bold, at the head of every sheet.</summary>
        private static List<Line> Preamble(ComplianceSchedule schedule)
        {
            var lines = new List<Line>();
            var first = true;
            foreach (var cells in schedule.Preamble())
            {
                lines.Add(new Line(cells, first ? Bold : Plain));
                first = false;
            }
            return lines;
        }

        private static readonly IReadOnlyList<string> QualityHeadings = new[]
        {
            "BWIC ID",
            "Opening unique id",
            "MEP element ids",
            "Status",
            "Data quality",
        };

        private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);

        // ---- the workbook ---------------------------------------------

        private static void AddSheet(WorkbookPart workbook, Sheets sheets, string name, List<Line> lines)
        {
            var part = workbook.AddNewPart<WorksheetPart>();

            var widest = 1;
            foreach (var line in lines)
                if (line.Cells.Count > widest) widest = line.Cells.Count;

            var data = new SheetData();
            for (var index = 0; index < lines.Count; index++)
            {
                var number = (uint)(index + 1);
                var row = new Row { RowIndex = number };
                var line = lines[index];
                for (var column = 0; column < line.Cells.Count; column++)
                    row.Append(TextCell(ColumnName(column) + number.ToString(CultureInfo.InvariantCulture), line.Cells[column], line.Style));
                data.Append(row);
            }

            // One width for every column: wide enough to read, narrow enough to scan across.
            var columns = new Columns(new Column { Min = 1, Max = (uint)widest, Width = 28, CustomWidth = true });
            part.Worksheet = new Worksheet(columns, data);

            sheets.Append(new Sheet
            {
                Id = workbook.GetIdOfPart(part),
                SheetId = (uint)(sheets.ChildElements.Count + 1),
                Name = name,
            });
        }

        /// <summary>
        /// Every cell is written as text, never as a formula or a number, so project data that
        /// opens with '=' stays the text it was and no value is reinterpreted by the spreadsheet.
        /// </summary>
        private static Cell TextCell(string reference, string value, uint style)
        {
            return new Cell
            {
                CellReference = reference,
                DataType = CellValues.InlineString,
                StyleIndex = style,
                InlineString = new InlineString(new Text(Escape(value ?? string.Empty)) { Space = SpaceProcessingModeValues.Preserve }),
            };
        }

        /// <summary>A, B, … Z, AA, AB …, from a zero-based column index.</summary>
        private static string ColumnName(int index)
        {
            var name = string.Empty;
            for (var n = index + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }

        /// <summary>
        /// Spreadsheet text escapes a character XML cannot carry as _xHHHH_, and so reads any
        /// _xHHHH_ already in the text as an escape. Both are written the way the format states,
        /// so the cell reads back exactly as given: a control character as itself, and a literal
        /// "_x0041_" as those seven characters rather than as "A".
        /// </summary>
        private static string Escape(string value)
        {
            StringBuilder text = null;
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                string replacement = null;

                if (IsEscapeAt(value, i)) replacement = "_x005F_";
                else if (!IsXmlCharacter(value, i)) replacement = "_x" + ((int)c).ToString("X4", CultureInfo.InvariantCulture) + "_";

                if (replacement == null)
                {
                    text?.Append(c);
                    continue;
                }

                if (text == null) text = new StringBuilder(value, 0, i, value.Length + 16);
                // Only the underscore of a literal "_xHHHH_" is replaced; the rest follows as it is.
                text.Append(replacement);
            }

            return text == null ? value : text.ToString();
        }

        private static bool IsEscapeAt(string value, int i)
        {
            if (value[i] != '_' || i + 6 >= value.Length || value[i + 1] != 'x' || value[i + 6] != '_') return false;
            for (var k = i + 2; k < i + 6; k++)
                if (!Uri.IsHexDigit(value[k])) return false;
            return true;
        }

        /// <summary>Tab, line breaks, and the ranges XML 1.0 allows; a lone half of a surrogate pair is not allowed.</summary>
        private static bool IsXmlCharacter(string value, int i)
        {
            var c = value[i];
            if (c == '\t' || c == '\n' || c == '\r') return true;
            if (c < ' ' || c == '\uFFFE' || c == '\uFFFF') return false;
            if (char.IsHighSurrogate(c)) return i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]);
            if (char.IsLowSurrogate(c)) return i > 0 && char.IsHighSurrogate(value[i - 1]);
            return true;
        }

        /// <summary>Style 0 is plain text and style 1 bold, for titles and headings.</summary>
        private static Stylesheet Styles()
        {
            return new Stylesheet(
                new Fonts(new Font(), new Font(new Bold())),
                new Fills(
                    new Fill(new PatternFill { PatternType = PatternValues.None }),
                    new Fill(new PatternFill { PatternType = PatternValues.Gray125 })),
                new Borders(new Border()),
                new CellStyleFormats(new CellFormat()),
                new CellFormats(
                    new CellFormat { FormatId = 0 },
                    new CellFormat { FormatId = 0, FontId = 1, ApplyFont = true }));
        }

        /// <summary>One row of a sheet: its cells and their style.</summary>
        private sealed class Line
        {
            public static readonly Line Blank = new Line(Array.Empty<string>(), Plain);

            public Line(IReadOnlyList<string> cells, uint style)
            {
                Cells = cells ?? Array.Empty<string>();
                Style = style;
            }

            public IReadOnlyList<string> Cells { get; }

            public uint Style { get; }
        }
    }
}
