using System;
using System.Collections.Generic;
using System.Text;

namespace BWICCompliance.Core.Model.Reporting {
    /// <summary>
    /// Report sections as plain text, the same sections in the same order a window shows, so the
    /// copied report and the window cannot say different things.
    /// </summary>
    public static class ReportSections {
        /// <summary>
        /// The sections as text: each heading in capitals with its badge beside it, the body under
        /// it, and a blank line after.
        /// </summary>
        public static string ToText(IReadOnlyList<ReportSection> sections) {
            if (sections == null) {
                throw new ArgumentNullException(nameof(sections));
            }

            var text = new StringBuilder();
            foreach (ReportSection section in sections) {
                if (section == null) {
                    continue;
                }
                text.Append(section.Title.ToUpperInvariant());
                if (section.Badge != null) {
                    text.Append("  [").Append(section.Badge).Append(']');
                }
                text.AppendLine();
                if (section.Body.Length > 0) {
                    text.AppendLine(section.Body);
                }
                text.AppendLine();
            }
            return text.ToString();
        }

        /// <summary>
        /// A section body without the blank lines before it or the white space after it. The first
        /// line keeps its indentation, so it lines up with the lines under it.
        /// </summary>
        public static string Trim(string body) {
            if (string.IsNullOrEmpty(body)) {
                return string.Empty;
            }

            string trimmed = body.TrimEnd();
            // Only whole blank lines are dropped from the front, never the indent of the first
            // line that has something on it.
            int start = 0;
            for (int i = 0; i < trimmed.Length; i++) {
                char c = trimmed[i];
                if (c == '\n') {
                    start = i + 1;
                } else if (!char.IsWhiteSpace(c)) {
                    break;
                }
            }
            return trimmed.Substring(start);
        }
    }
}
