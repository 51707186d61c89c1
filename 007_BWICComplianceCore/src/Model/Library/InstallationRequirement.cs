namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// One condition the documentation sets on installing a tested system: a fixing, a coverage, a
    /// support and so on. A mandatory one is a requirement; the others are recommendations.
    /// </summary>
    public sealed class InstallationRequirement {
        /// <param name="id">The row's id, unique within the library.</param>
        /// <param name="category">What kind of requirement it is.</param>
        /// <param name="requirement">What the document requires, in its words.</param>
        /// <param name="isMandatory">True for a requirement, false for a recommendation.</param>
        /// <param name="notes">Anything the document adds.</param>
        public InstallationRequirement(
            string id, InstallationRequirementCategory category, string requirement, bool isMandatory,
            string notes = null) {
            Id = id;
            Category = category;
            Requirement = requirement;
            IsMandatory = isMandatory;
            Notes = notes;
        }

        /// <summary>The row's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>What kind of requirement it is.</summary>
        public InstallationRequirementCategory Category { get; }

        /// <summary>What the document requires, in its words.</summary>
        public string Requirement { get; }

        /// <summary>True for a requirement, false for a recommendation.</summary>
        public bool IsMandatory { get; }

        /// <summary>Anything the document adds, or null.</summary>
        public string Notes { get; }

        /// <summary>The same requirement under another id, for a record saved beside the one it was copied from.</summary>
        public InstallationRequirement WithId(string id) => new InstallationRequirement(id, Category, Requirement, IsMandatory, Notes);
    }
}
