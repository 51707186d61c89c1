using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Whether the package parameter exists in the project, and which of the mapped openings'
    /// categories it covers - read before anything is written, so a missing parameter is offered
    /// for creation rather than failing once per opening.
    /// </summary>
    public sealed class PackageParameterState
    {
        /// <param name="parameterName">The parameter asked about.</param>
        /// <param name="isBound">Whether a parameter of that name is bound in the project.</param>
        /// <param name="isBoundToType">Whether that binding is a type binding, which a package per opening cannot use.</param>
        /// <param name="coveredCategories">The openings' categories the binding covers.</param>
        /// <param name="missingCategories">The openings' categories the binding does not cover.</param>
        /// <param name="BecauseNotFound">Why the state could not be read at all, or null when it was.</param>
        public PackageParameterState(
            string parameterName,
            bool isBound,
            bool isBoundToType,
            IReadOnlyList<string> coveredCategories,
            IReadOnlyList<string> missingCategories,
            string? BecauseNotFound)
        {
            ParameterName = parameterName ?? string.Empty;
            IsBound = isBound;
            IsBoundToType = isBoundToType;
            CoveredCategories = coveredCategories ?? Array.Empty<string>();
            MissingCategories = missingCategories ?? Array.Empty<string>();
            this.BecauseNotFound = string.IsNullOrWhiteSpace(BecauseNotFound) ? null : BecauseNotFound;
        }

        /// <summary>The parameter asked about.</summary>
        public string ParameterName { get; }

        /// <summary>Whether a parameter of that name is bound in the project.</summary>
        public bool IsBound { get; }

        /// <summary>Whether it is bound to types rather than to each opening.</summary>
        public bool IsBoundToType { get; }

        /// <summary>The openings' categories it already covers.</summary>
        public IReadOnlyList<string> CoveredCategories { get; }

        /// <summary>The openings' categories it does not cover yet.</summary>
        public IReadOnlyList<string> MissingCategories { get; }

        /// <summary>Why nothing could be read, such as "there is no open model."; null when the state was read.</summary>
        public string? BecauseNotFound { get; }

        /// <summary>Whether every opening can take the package as it is.</summary>
        public bool IsReadyToWrite =>
            BecauseNotFound == null && IsBound && !IsBoundToType && MissingCategories.Count == 0;

        /// <summary>
        /// Whether the parameter can be created, or its binding extended, to cover the openings. A
        /// type parameter is never rebound: it was put there on purpose.
        /// </summary>
        public bool CanBeCreated =>
            BecauseNotFound == null && !IsBoundToType && MissingCategories.Count > 0;

        /// <summary>The state in a sentence or two, with what can be done about it.</summary>
        public string Describe()
        {
            string name = ParameterName.Length == 0 ? "The package parameter" : "'" + ParameterName + "'";

            if (BecauseNotFound != null)
            {
                return name + " could not be checked: " + BecauseNotFound;
            }

            if (IsBoundToType)
            {
                return name + " is a type parameter in this project. A package belongs to each opening, so it has to be an "
                    + "instance parameter, and a type parameter is left as the project set it up. Choose another parameter "
                    + "name for the packages.";
            }

            if (!IsBound)
            {
                if (MissingCategories.Count == 0)
                {
                    return name + " is not a parameter in this project, and these openings give no category to create it on.";
                }

                return name + " is not a parameter in this project yet. It can be created as a text instance parameter on "
                    + Join(MissingCategories) + ".";
            }

            if (MissingCategories.Count > 0)
            {
                return name + " is on " + (CoveredCategories.Count == 0 ? "none of these openings' categories" : Join(CoveredCategories))
                    + " but not on " + Join(MissingCategories) + ". It can be extended to cover "
                    + (MissingCategories.Count == 1 ? "it" : "them") + " as well; nothing it already covers is removed.";
            }

            return name + " is on every category these openings belong to"
                + (CoveredCategories.Count == 0 ? "." : " (" + Join(CoveredCategories) + ").");
        }

        private static string Join(IReadOnlyList<string> names)
        {
            return names.Count == 0 ? "no category" : string.Join(", ", names);
        }
    }
}
