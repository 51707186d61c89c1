using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One material name as the survey found it: on which side, on how many elements and where, what
    /// the software already makes of it, and the elements behind it.
    /// </summary>
    public sealed class MaterialFinding
    {
        /// <summary>How many elements a finding records the ids of; the rest are only counted.</summary>
        public const int ElementCap = 200;

        /// <summary>How many ids the one-line preview shows before it only counts.</summary>
        private const int PreviewCount = 5;

        public MaterialFinding(
            string? materialName,
            MaterialSide side,
            MaterialStanding standing,
            HostMaterialFamily construction,
            ServiceMaterial material,
            HostKind hostKind,
            ServiceType serviceType,
            string? explanation,
            IReadOnlyList<string>? contexts,
            string? contextSummary,
            string? sourceSummary,
            int elements,
            IReadOnlyList<MaterialElementRef>? elementRefs)
        {
            MaterialName = (materialName ?? string.Empty).Trim();
            Side = side;
            Standing = standing;
            Construction = construction;
            Material = material;
            HostKind = hostKind;
            ServiceType = serviceType;
            Explanation = explanation ?? string.Empty;
            Contexts = contexts ?? Array.Empty<string>();
            ContextSummary = contextSummary ?? string.Empty;
            SourceSummary = sourceSummary ?? string.Empty;
            ElementRefs = elementRefs ?? Array.Empty<MaterialElementRef>();
            // The count is never below the ids recorded, whatever the caller says.
            Elements = Math.Max(elements, ElementRefs.Count);
        }

        /// <summary>The name as the model spells it; empty for elements that carry none.</summary>
        public string MaterialName { get; }

        public MaterialSide Side { get; }

        /// <summary>What the software already makes of the name.</summary>
        public MaterialStanding Standing { get; }

        /// <summary>A host's construction, as read or recorded; Unknown when there is none.</summary>
        public HostMaterialFamily Construction { get; }

        /// <summary>A service's material, as read or recorded; Unknown when there is none.</summary>
        public ServiceMaterial Material { get; }

        /// <summary>The kind of host the name was found on; Unknown when it is on several kinds, or on services.</summary>
        public HostKind HostKind { get; }

        /// <summary>The kind of service the name was found on; Unknown when it is on several kinds, or on hosts.</summary>
        public ServiceType ServiceType { get; }

        /// <summary>Why the name stands as it does, in a sentence or two.</summary>
        public string Explanation { get; }

        /// <summary>The categories the name was found in, each once, as the model names them.</summary>
        public IReadOnlyList<string> Contexts { get; }

        /// <summary>Where the name was found, in the reader's words: each category with its count.</summary>
        public string ContextSummary { get; }

        /// <summary>The models that carry the name.</summary>
        public string SourceSummary { get; }

        /// <summary>How many elements carry the name, recorded or not.</summary>
        public int Elements { get; }

        /// <summary>The elements behind the name, up to <see cref="ElementCap"/>.</summary>
        public IReadOnlyList<MaterialElementRef> ElementRefs { get; }

        /// <summary>Elements counted beyond those an id is recorded for.</summary>
        public int ElementsBeyondTheCap => Elements - ElementRefs.Count;

        /// <summary>
        /// Whether a reviewer can record an answer for the name: one nothing reads, or reads only in
        /// part, and one already answered, so the answer can be corrected. A name read in full, or
        /// elements with no name at all, cannot be.
        /// </summary>
        public bool CanBeMapped =>
            Standing == MaterialStanding.Unrecognised
            || Standing == MaterialStanding.Incomplete
            || Standing == MaterialStanding.Mapped
            || Standing == MaterialStanding.NotTheServiceMaterial;

        /// <summary>Whether any element behind the name is in the open model, so its id can be copied and selected.</summary>
        public bool HasElementIds
        {
            get
            {
                foreach (MaterialElementRef reference in ElementRefs)
                {
                    if (reference != null && !reference.IsLink)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>A preview of the ids for the grid: the first few, then how many more.</summary>
        public string ElementSummary
        {
            get
            {
                var parts = new List<string>(PreviewCount);
                for (int i = 0; i < ElementRefs.Count && parts.Count < PreviewCount; i++)
                {
                    parts.Add(Describe(ElementRefs[i]));
                }

                int more = Elements - parts.Count;
                string text = string.Join(", ", parts);
                return more > 0
                    ? text + (text.Length == 0 ? string.Empty : " and ") + more.ToString(System.Globalization.CultureInfo.InvariantCulture) + " more"
                    : text;
            }
        }

        /// <summary>Every recorded element, one line each with its model, and a last line for any beyond the cap.</summary>
        public string ElementDetail
        {
            get
            {
                var lines = new List<string>(ElementRefs.Count + 1);
                foreach (MaterialElementRef reference in ElementRefs)
                {
                    lines.Add(reference.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + " - " + (reference.Model.Length == 0 ? (reference.IsLink ? "a linked model" : "the open model") : reference.Model)
                        + (reference.IsLink ? " (linked)" : string.Empty));
                }

                if (ElementsBeyondTheCap > 0)
                {
                    lines.Add("... and " + ElementsBeyondTheCap.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + " more, not recorded: the list stops at " + ElementCap.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".");
                }

                return string.Join(Environment.NewLine, lines);
            }
        }

        private static string Describe(MaterialElementRef reference)
        {
            string id = reference.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return reference.IsLink
                ? id + " in " + (reference.Model.Length == 0 ? "a link" : "'" + reference.Model + "'")
                : id;
        }
    }
}
