using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What a saved selection of material answers comes to against the names a model shows: the
    /// answers that apply, the names it answers that the model does not carry, or why it was refused.
    /// </summary>
    public sealed class MaterialSelectionMatch
    {
        /// <summary>How many names a description lists before it only counts the rest.</summary>
        private const int NamedInDescription = 5;

        public MaterialSelectionMatch(
            IReadOnlyList<MaterialAnswer> applies,
            IReadOnlyList<string> notInThisModel,
            int unusable,
            string? refusal)
        {
            Applies = applies ?? throw new ArgumentNullException(nameof(applies));
            NotInThisModel = notInThisModel ?? throw new ArgumentNullException(nameof(notInThisModel));
            Unusable = unusable;
            Refusal = refusal;
        }

        /// <summary>A file that could not be used at all, and why.</summary>
        public static MaterialSelectionMatch Refused(string reason)
        {
            return new MaterialSelectionMatch(Array.Empty<MaterialAnswer>(), Array.Empty<string>(), 0, reason);
        }

        /// <summary>The answers for names the model shows, in the file's order.</summary>
        public IReadOnlyList<MaterialAnswer> Applies { get; }

        /// <summary>The names the file answers that this model does not carry, each once.</summary>
        public IReadOnlyList<string> NotInThisModel { get; }

        /// <summary>Entries with no name or no answer, which were left out.</summary>
        public int Unusable { get; }

        /// <summary>Why nothing was applied; null when the file could be used.</summary>
        public string? Refusal { get; }

        /// <summary>One plain account of the load, for the status line and the dialog alike.</summary>
        public string Describe()
        {
            if (Refusal != null)
            {
                return Refusal;
            }

            var text = new StringBuilder(160);
            text.Append(Applies.Count == 1 ? "1 answer applied" : Count(Applies.Count) + " answers applied")
                .Append(Applies.Count == 0 ? "." : "; the names it answers are ticked.");

            if (NotInThisModel.Count > 0)
            {
                text.Append(' ')
                    .Append(NotInThisModel.Count == 1 ? "1 name is" : Count(NotInThisModel.Count) + " names are")
                    .Append(" not in this model: ");

                int shown = Math.Min(NamedInDescription, NotInThisModel.Count);
                for (int i = 0; i < shown; i++)
                {
                    if (i > 0)
                    {
                        text.Append(", ");
                    }

                    text.Append('\'').Append(NotInThisModel[i]).Append('\'');
                }

                if (NotInThisModel.Count > shown)
                {
                    text.Append(" and ").Append(Count(NotInThisModel.Count - shown)).Append(" more");
                }

                text.Append('.');
            }

            if (Unusable > 0)
            {
                text.Append(' ')
                    .Append(Unusable == 1 ? "1 entry" : Count(Unusable) + " entries")
                    .Append(" named nothing or answered nothing and ")
                    .Append(Unusable == 1 ? "was" : "were")
                    .Append(" left out.");
            }

            return text.ToString();
        }

        private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
