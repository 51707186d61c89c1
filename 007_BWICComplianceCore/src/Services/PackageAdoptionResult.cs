using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What reading the model's own packages did to the project's mappings: how many openings were
    /// taken over from the model, and how many carry a package in the model that the project
    /// records differently.
    /// </summary>
    public sealed class PackageAdoptionResult
    {
        /// <summary>Nothing was read, so nothing changed.</summary>
        public static PackageAdoptionResult Nothing { get; } = new PackageAdoptionResult(0, 0);

        public PackageAdoptionResult(int adopted, int disagreed)
        {
            Adopted = adopted < 0 ? 0 : adopted;
            Disagreed = disagreed < 0 ? 0 : disagreed;
        }

        /// <summary>Openings that had no mapping and took the package the model gives them.</summary>
        public int Adopted { get; }

        /// <summary>
        /// Openings whose package in the model differs from the project's mapping. The mapping is
        /// kept; the model's value is what a write would replace.
        /// </summary>
        public int Disagreed { get; }

        /// <summary>True when the mappings changed and need saving.</summary>
        public bool Changed => Adopted > 0;

        /// <summary>What was adopted and what disagreed, in words; empty when neither happened.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            if (Adopted > 0)
            {
                text.Append(Adopted == 1 ? "One opening" : Count(Adopted) + " openings")
                    .Append(" already carried a package in the model that this project had not recorded, and ")
                    .Append(Adopted == 1 ? "it was" : "they were")
                    .Append(" taken into the mappings.");
            }

            if (Disagreed > 0)
            {
                if (text.Length > 0)
                {
                    text.Append(' ');
                }

                text.Append(Disagreed == 1 ? "One opening carries" : Count(Disagreed) + " openings carry")
                    .Append(" a different package in the model from the one this project records. The project's mapping is kept, and writing to the model would replace what the model holds.");
            }

            return text.ToString();
        }

        private static string Count(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
