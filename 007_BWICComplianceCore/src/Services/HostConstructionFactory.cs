using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Interprets what was read off a host element: its fire rating from the parameters the project
    /// names, its thickness, and what it is built from.
    /// </summary>
    /// <remarks>
    /// The reader records what the element says and nothing more; every judgement about it is made
    /// here, under the project's parameter mappings, so every surface that resolves a host reads it
    /// the same way.
    /// </remarks>
    public sealed class HostConstructionFactory
    {
        /// <summary>How far the stated and layered thicknesses may differ before the difference is worth saying.</summary>
        private const double ThicknessAgreementMillimetres = 1d;

        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        private readonly ParameterMappingSettings _mappings;

        public HostConstructionFactory(ParameterMappingSettings mappings)
        {
            _mappings = mappings ?? throw new ArgumentNullException(nameof(mappings));
        }

        /// <summary>Builds the construction the opening is assessed against.</summary>
        public HostConstruction Create(HostElementFacts facts)
        {
            if (facts == null)
            {
                throw new ArgumentNullException(nameof(facts));
            }

            (HostMaterialFamily family, ValueProvenance materialProvenance) = MaterialFamilyClassifier.Classify(
                facts.Layers,
                facts.TypeName,
                _mappings.HostConstructionRules,
                facts.Kind);

            (Length? thickness, ValueProvenance thicknessProvenance) = Thickness(facts);

            return new HostConstruction(
                facts.Ref,
                facts.Kind,
                facts.TypeName,
                facts.ResolvedBy,
                family,
                materialProvenance,
                thickness,
                thicknessProvenance,
                ReadFireRating(facts),
                facts.Structural);
        }

        /// <summary>
        /// The rating held by the first mapped parameter that has a value: each name in the order the
        /// settings list them, on the preferred side of the element first. Null when none of them is
        /// there, which is a different fact from a value that could not be read.
        /// </summary>
        private FireRating? ReadFireRating(HostElementFacts facts)
        {
            if (_mappings.FireRatingParameters == null)
            {
                return null;
            }

            IReadOnlyDictionary<string, string> first = _mappings.PreferInstanceParameters ? facts.InstanceParameters : facts.TypeParameters;
            IReadOnlyDictionary<string, string> second = _mappings.PreferInstanceParameters ? facts.TypeParameters : facts.InstanceParameters;

            foreach (string name in _mappings.FireRatingParameters)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                string? value = Lookup(first, name.Trim()) ?? Lookup(second, name.Trim());
                if (value != null)
                {
                    return FireRatingParser.Parse(value);
                }
            }

            return null;
        }

        /// <summary>
        /// Revit's own figure for the host's thickness where it states one, else the sum of its
        /// layers; the provenance says which, and says so when the two disagree.
        /// </summary>
        private static (Length? Thickness, ValueProvenance Provenance) Thickness(HostElementFacts facts)
        {
            Length? nominal = Positive(facts.NominalThickness);
            Length? compound = Positive(facts.CompoundThickness);

            if (nominal.HasValue)
            {
                string source = facts.Kind == HostKind.Wall ? "wall width" : "thickness";
                string? note = null;
                if (compound.HasValue
                    && Math.Abs(compound.Value.Millimetres - nominal.Value.Millimetres) > ThicknessAgreementMillimetres)
                {
                    note = "The layers of its type add up to " + Millimetres(compound.Value)
                        + ", which is not the " + Millimetres(nominal.Value) + " Revit states; Revit's figure is used.";
                }

                return (nominal, ValueProvenance.FromBuiltInParameter(source, note));
            }

            if (compound.HasValue)
            {
                return (compound, ValueProvenance.FromGeometry(
                    "compound structure",
                    "The sum of the " + facts.Layers.Count.ToString(Culture) + " layer(s) of its type; Revit states no thickness of its own."));
            }

            return (null, ValueProvenance.Unknown);
        }

        private static Length? Positive(Length? length)
        {
            return length.HasValue && length.Value.Millimetres > 0d ? length : null;
        }

        private static string? Lookup(IReadOnlyDictionary<string, string> parameters, string name)
        {
            if (parameters == null)
            {
                return null;
            }

            if (parameters.TryGetValue(name, out string value))
            {
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }

            // The reader's dictionaries ignore case; one that does not is searched by hand.
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return string.IsNullOrWhiteSpace(pair.Value) ? null : pair.Value;
                }
            }

            return null;
        }

        private static string Millimetres(Length length)
        {
            return length.Millimetres.ToString("0.#", Culture) + " mm";
        }
    }
}
