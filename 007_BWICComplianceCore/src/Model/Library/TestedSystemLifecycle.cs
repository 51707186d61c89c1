namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// The review workflow of a tested system: which state may follow which, and which state may be
    /// matched. Stated once, so every surface that offers a transition gives the same answer.
    /// </summary>
    /// <remarks>
    /// A draft is submitted for review or approved directly; a record awaiting review is approved,
    /// rejected, or returned to draft; a rejected record goes back to draft for correction or is
    /// archived; a verified record is only archived. An archived record is final: its content is
    /// carried forward by a new revision, not by a transition.
    /// </remarks>
    public static class TestedSystemLifecycle {
        /// <summary>Whether a record in <paramref name="from"/> may move to <paramref name="to"/>. Staying put is not a transition.</summary>
        public static bool CanTransition(LifecycleState from, LifecycleState to) {
            switch (from) {
                case LifecycleState.Draft:
                    return to == LifecycleState.PendingReview || to == LifecycleState.Verified;
                case LifecycleState.PendingReview:
                    return to == LifecycleState.Verified || to == LifecycleState.Rejected
                        || to == LifecycleState.Draft;
                case LifecycleState.Rejected:
                    return to == LifecycleState.Draft || to == LifecycleState.Archived;
                case LifecycleState.Verified:
                    return to == LifecycleState.Archived;
                default:
                    // Archived, and any state added later, leads nowhere until it is listed here.
                    return false;
            }
        }

        /// <summary>
        /// Whether a record in <paramref name="state"/> may be matched: only a verified one. A draft,
        /// a record awaiting or refused a decision, and an archived record are never a statement the
        /// library stands behind.
        /// </summary>
        public static bool IsMatchable(LifecycleState state) => state == LifecycleState.Verified;
    }
}
