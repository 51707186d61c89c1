using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// What the classification rules established about one service: its type, material and form
    /// factor, each with the rule that decided it and how far it can be relied on, and what was set
    /// aside on the way.
    /// </summary>
    /// <remarks>
    /// A value that was not established is its Unknown member with Failed confidence, never a guess.
    /// </remarks>
    public sealed class ServiceClassificationResult {
        /// <summary>Creates the result.</summary>
        /// <param name="type">The service type; Unknown when not established.</param>
        /// <param name="typeConfidence">How far the type can be relied on.</param>
        /// <param name="material">The material; Unknown when not established.</param>
        /// <param name="materialConfidence">How far the material can be relied on.</param>
        /// <param name="formFactor">The cross-section; Unknown when not established.</param>
        /// <param name="typeRuleId">The rule that set the type, "category" when the category did, or null.</param>
        /// <param name="materialRuleId">The rule that set the material, or null.</param>
        /// <param name="detail">A rule's own wording for the material, or null.</param>
        /// <param name="firedRules">Every rule that contributed a value, in the order applied; null reads as none.</param>
        /// <param name="materialConflict">Why the material was left unestablished when rules disagreed, or null.</param>
        /// <param name="materialNamesIgnored">Material names withdrawn as not the service's material; null reads as none.</param>
        public ServiceClassificationResult(
            ServiceType type,
            ParseConfidence typeConfidence,
            ServiceMaterial material,
            ParseConfidence materialConfidence,
            ServiceFormFactor formFactor,
            string? typeRuleId,
            string? materialRuleId,
            string? detail,
            IReadOnlyList<string>? firedRules,
            string? materialConflict,
            IReadOnlyList<string>? materialNamesIgnored) {
            Type = type;
            TypeConfidence = typeConfidence;
            Material = material;
            MaterialConfidence = materialConfidence;
            FormFactor = formFactor;
            TypeRuleId = typeRuleId;
            MaterialRuleId = materialRuleId;
            Detail = string.IsNullOrWhiteSpace(detail) ? null : detail;
            FiredRules = firedRules ?? Array.Empty<string>();
            MaterialConflict = string.IsNullOrWhiteSpace(materialConflict) ? null : materialConflict;
            MaterialNamesIgnored = materialNamesIgnored ?? Array.Empty<string>();
        }

        /// <summary>Nothing established: the stand-in for a service no element was examined for.</summary>
        public static ServiceClassificationResult Unknown { get; } = new ServiceClassificationResult(
            ServiceType.Unknown, ParseConfidence.Failed,
            ServiceMaterial.Unknown, ParseConfidence.Failed,
            ServiceFormFactor.Unknown,
            null, null, null, null, null, null);

        /// <summary>The service type; Unknown when not established.</summary>
        public ServiceType Type { get; }

        /// <summary>How far the type can be relied on; Failed when not established.</summary>
        public ParseConfidence TypeConfidence { get; }

        /// <summary>The material; Unknown when not established.</summary>
        public ServiceMaterial Material { get; }

        /// <summary>How far the material can be relied on; Failed when not established.</summary>
        public ParseConfidence MaterialConfidence { get; }

        /// <summary>The cross-section; Unknown when not established.</summary>
        public ServiceFormFactor FormFactor { get; }

        /// <summary>The rule that set the type, "category" when the category did, or null.</summary>
        public string? TypeRuleId { get; }

        /// <summary>The rule that set the material, or null.</summary>
        public string? MaterialRuleId { get; }

        /// <summary>A rule's own wording for the material, or null.</summary>
        public string? Detail { get; }

        /// <summary>Every rule that contributed a value, in the order applied.</summary>
        public IReadOnlyList<string> FiredRules { get; }

        /// <summary>Why the material was left unestablished when rules claimed incompatible ones, or null.</summary>
        public string? MaterialConflict { get; }

        /// <summary>Material names withdrawn as not what the service is made of.</summary>
        public IReadOnlyList<string> MaterialNamesIgnored { get; }

        /// <summary>True when a type was established.</summary>
        public bool IsTypeEstablished => Type != ServiceType.Unknown;

        /// <summary>True when a material was established.</summary>
        public bool IsMaterialEstablished => Material != ServiceMaterial.Unknown;
    }
}
