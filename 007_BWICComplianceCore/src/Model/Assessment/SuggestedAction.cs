using System;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One thing someone can do to bring an opening within a tested system's scope, as the advice
    /// catalogue states it.
    /// </summary>
    public sealed class SuggestedAction {
        /// <param name="actionCode">The action's code, unique within the catalogue.</param>
        /// <param name="title">The action, in a few words.</param>
        /// <param name="detail">What it involves; null is read as empty.</param>
        /// <param name="owner">Who must act.</param>
        /// <param name="requiresSpecialistInput">Whether a specialist's judgement is needed.</param>
        public SuggestedAction(string actionCode, string title, string? detail, ActionOwner owner, bool requiresSpecialistInput) {
            ActionCode = actionCode ?? throw new ArgumentNullException(nameof(actionCode));
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Detail = detail ?? string.Empty;
            Owner = owner;
            RequiresSpecialistInput = requiresSpecialistInput;
        }

        /// <summary>The action's code.</summary>
        public string ActionCode { get; }

        /// <summary>The action, in a few words.</summary>
        public string Title { get; }

        /// <summary>What it involves. Never null.</summary>
        public string Detail { get; }

        /// <summary>Who must act.</summary>
        public ActionOwner Owner { get; }

        /// <summary>Whether a specialist's judgement is needed.</summary>
        public bool RequiresSpecialistInput { get; }
    }
}
