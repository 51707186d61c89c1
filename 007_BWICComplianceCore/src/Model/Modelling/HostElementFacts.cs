using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// What the model states about one host element, read without interpreting it: its kind and
    /// names, its layers and thicknesses, its structural flag and its parameters as text. Deciding
    /// what the host is made of, how thick it is and how it is rated is left to whoever builds the
    /// <see cref="HostConstruction"/> from these facts.
    /// </summary>
    public sealed class HostElementFacts {
        /// <summary>Creates the facts.</summary>
        /// <param name="ref">The host element.</param>
        /// <param name="kind">The kind of construction.</param>
        /// <param name="typeName">The type name, or empty.</param>
        /// <param name="resolvedBy">How the host was found for the opening.</param>
        /// <param name="family">The type's family name, or null.</param>
        /// <param name="level">The level, or null.</param>
        /// <param name="phase">The phase it was created in, or null.</param>
        /// <param name="designOption">The design option, or null.</param>
        /// <param name="compoundThickness">The layers summed, or null when there are none.</param>
        /// <param name="nominalThickness">The thickness the element itself reports, or null.</param>
        /// <param name="layers">The compound structure, outermost first; null reads as none.</param>
        /// <param name="structural">Whether the model flags the element as structural.</param>
        /// <param name="instanceParameters">The instance parameters as text; null reads as none.</param>
        /// <param name="typeParameters">The type parameters as text; null reads as none.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ref"/> is null.</exception>
        public HostElementFacts(
            ElementRef @ref,
            HostKind kind,
            string? typeName,
            HostResolutionMethod resolvedBy,
            string? family,
            string? level,
            string? phase,
            string? designOption,
            Length? compoundThickness,
            Length? nominalThickness,
            IReadOnlyList<MaterialLayer>? layers,
            Trilean structural,
            IReadOnlyDictionary<string, string>? instanceParameters,
            IReadOnlyDictionary<string, string>? typeParameters) {
            Ref = @ref ?? throw new ArgumentNullException(nameof(@ref));
            Kind = kind;
            TypeName = typeName ?? string.Empty;
            ResolvedBy = resolvedBy;
            Family = family;
            Level = level;
            Phase = phase;
            DesignOption = designOption;
            CompoundThickness = compoundThickness;
            NominalThickness = nominalThickness;
            Layers = layers ?? Array.Empty<MaterialLayer>();
            Structural = structural;
            InstanceParameters = instanceParameters ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            TypeParameters = typeParameters ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The host element.</summary>
        public ElementRef Ref { get; }

        /// <summary>The kind of construction.</summary>
        public HostKind Kind { get; }

        /// <summary>The type name, or empty.</summary>
        public string TypeName { get; }

        /// <summary>How the host was found for the opening.</summary>
        public HostResolutionMethod ResolvedBy { get; }

        /// <summary>The type's family name, or null.</summary>
        public string? Family { get; }

        /// <summary>The level, or null.</summary>
        public string? Level { get; }

        /// <summary>The phase the element was created in, or null.</summary>
        public string? Phase { get; }

        /// <summary>The design option, or null.</summary>
        public string? DesignOption { get; }

        /// <summary>The thickness of the compound structure's layers summed, or null when there are none.</summary>
        public Length? CompoundThickness { get; }

        /// <summary>The thickness the element itself reports, or null.</summary>
        public Length? NominalThickness { get; }

        /// <summary>The compound structure, outermost first; empty when the host has none.</summary>
        public IReadOnlyList<MaterialLayer> Layers { get; }

        /// <summary>Whether the model flags the element as structural; Indeterminate when it does not say.</summary>
        public Trilean Structural { get; }

        /// <summary>The instance parameters as text.</summary>
        public IReadOnlyDictionary<string, string> InstanceParameters { get; }

        /// <summary>The type parameters as text.</summary>
        public IReadOnlyDictionary<string, string> TypeParameters { get; }
    }
}
