/*
 * Decides, for each library action and a selected tested system, whether the action may be offered
 * and, when not, the message to show instead. Evaluate lets through the actions that need no
 * record, refuses the rest when no record is selected, and otherwise hands each action to its own
 * rule. Those rules read the record's demo flag, lifecycle state, provenance, evidence, scope and
 * validation result. For runs Evaluate over every action in a fixed order, and ActionAvailability
 * carries each outcome, its factories refusing to build a refusal without a reason.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Whether a library action is open to the user, decided from the record itself.
    ///
    /// Whether an action may be offered is a state of the record, so it is decided here and every surface
    /// repeats the answer. Demo and AI-extracted records are never offered for verification.
    /// </summary>
    public static class LibraryActions
    {
        /// <summary>
        /// The actions for a system. A refusal states what to do rather than only that an action is closed,
        /// because a closed action with a reason beside it gets read and a greyed command with none does not.
        /// </summary>
        public static IReadOnlyList<ActionAvailability> For(TestedSystem system)
        {
            // One result per entry of All, in All's order.
            var actions = new List<ActionAvailability>(All.Length);
            foreach (LibraryAction action in All) actions.Add(Evaluate(action, system));
            return actions;
        }

        /// <summary>
        /// A new array of the 13 actions on every read, so a caller that changes the one it
        /// receives cannot change what For or any other caller sees.
        /// </summary>
        public static LibraryAction[] All => new[]
        {
            LibraryAction.Add,
            LibraryAction.Edit,
            LibraryAction.Duplicate,
            LibraryAction.SubmitForReview,
            LibraryAction.Approve,
            LibraryAction.Reject,
            LibraryAction.CreateRevision,
            LibraryAction.Archive,
            LibraryAction.Remove,
            LibraryAction.ViewEvidence,
            LibraryAction.Import,
            LibraryAction.Export,
            LibraryAction.ExportRecord
        };

        public static string Label(LibraryAction action)
        {
            switch (action)
            {
                case LibraryAction.Add: return "Add Tested Detail";
                case LibraryAction.Edit: return "Edit";
                case LibraryAction.Duplicate: return "Duplicate";
                case LibraryAction.SubmitForReview: return "Submit for Review";
                case LibraryAction.Approve: return "Approve";
                case LibraryAction.Reject: return "Reject";
                case LibraryAction.CreateRevision: return "Create Revision";
                case LibraryAction.Archive: return "Archive";
                case LibraryAction.Remove: return "Remove";
                case LibraryAction.ViewEvidence: return "View Evidence";
                case LibraryAction.Import: return "Import Data Pack";
                case LibraryAction.Export: return "Export List";
                case LibraryAction.ExportRecord: return "Export Tested Detail";
                // Any action without its own label here falls back to its enum name.
                default: return action.ToString();
            }
        }

        public static ActionAvailability Evaluate(LibraryAction action, TestedSystem system)
        {
            string label = Label(action);

            // Adding, importing and exporting the list do not act on a selected record, so they
            // are offered even when system is null.
            if (action == LibraryAction.Add || action == LibraryAction.Import || action == LibraryAction.Export)
                return ActionAvailability.Available(action, label);

            // Every rule below reads the record, so a missing selection is refused once here
            // rather than in each rule.
            if (system == null)
                return ActionAvailability.Unavailable(action, label, "Select a system first.");

            switch (action)
            {
                case LibraryAction.Edit: return EvaluateEdit(system, label);
                case LibraryAction.Duplicate: return EvaluateDuplicate(system, label);
                case LibraryAction.SubmitForReview: return EvaluateSubmit(system, label);
                case LibraryAction.Approve: return EvaluateDecision(system, label, approving: true);
                case LibraryAction.Reject: return EvaluateDecision(system, label, approving: false);
                case LibraryAction.CreateRevision: return EvaluateCreateRevision(system, label);
                case LibraryAction.Archive: return EvaluateArchive(system, label);
                case LibraryAction.Remove: return EvaluateRemove(system, label);
                case LibraryAction.ExportRecord: return EvaluateExportRecord(system, label);
                // Viewing evidence is judged by the evidence count alone, whatever the demo flag
                // or lifecycle state.
                case LibraryAction.ViewEvidence:
                    if (system.Evidence.Count == 0)
                        return ActionAvailability.Unavailable(action, label, "This record cites no evidence document.");
                    return ActionAvailability.Available(action, label);
            }
            // Reached only by an action the switch does not name; every entry of All is named
            // above or before it, so For never produces this refusal.
            return ActionAvailability.Unavailable(action, label, "This action is not implemented.");
        }

        /// <summary>
        /// A record of the user's own can be exported; a demo record cannot, because it states no limits.
        /// </summary>
        static ActionAvailability EvaluateExportRecord(TestedSystem system, string label)
        {
            // Only the demo flag is checked: a record of the user's own can be exported in any
            // lifecycle state.
            if (system.IsDemoData)
                return ActionAvailability.Unavailable(LibraryAction.ExportRecord, label,
                    "A demo record states no dimensional limits, so the exported file would be an empty "
                    + "record that looks like a real one in whatever library reads it. Export a record of "
                    + "your own instead.");
            return ActionAvailability.Available(LibraryAction.ExportRecord, label);
        }

        static ActionAvailability EvaluateEdit(TestedSystem system, string label)
        {
            // The demo check runs before the state checks, so a demo record always gets the demo
            // message whatever its state.
            if (system.IsDemoData)
                return ActionAvailability.Unavailable(LibraryAction.Edit, label,
                    "Demo records ship with the product and are not editable. Add a tested detail of your own "
                    + "instead.");

            // Verified, Archived and PendingReview are refused; any other state, Draft included,
            // falls through to available.
            switch (system.LifecycleState)
            {
                case LifecycleState.Verified:
                    return ActionAvailability.Unavailable(LibraryAction.Edit, label,
                        "A verified record cannot be edited — by anybody. Assessments have already been "
                        + "recorded against it and have to stay resolvable. Create a revision instead.");
                case LifecycleState.Archived:
                    return ActionAvailability.Unavailable(LibraryAction.Edit, label,
                        "An archived record is withdrawn from use and kept as it was. Create a revision to "
                        + "carry its content forward.");
                case LifecycleState.PendingReview:
                    return ActionAvailability.Unavailable(LibraryAction.Edit, label,
                        "The record is marked as awaiting a decision. Return it to draft before editing it, "
                        + "so that what is decided on is what was read.");
            }
            return ActionAvailability.Available(LibraryAction.Edit, label);
        }

        static ActionAvailability EvaluateDuplicate(TestedSystem system, string label)
        {
            // A copy of a demo record would be an empty record that looks like a real one.
            if (system.IsDemoData)
                return ActionAvailability.Unavailable(LibraryAction.Duplicate, label,
                    "A demo record states no dimensional limits, so a copy of one would be an empty record "
                    + "that looks like a real one. Add a tested detail instead.");
            // Only the demo flag is checked, so a record can be duplicated from any lifecycle
            // state, Verified and Archived included.
            return ActionAvailability.Available(LibraryAction.Duplicate, label);
        }

        static ActionAvailability EvaluateSubmit(TestedSystem system, string label)
        {
            if (system.IsDemoData)
                return ActionAvailability.Unavailable(LibraryAction.SubmitForReview, label,
                    "Demo records are never submitted for verification.");
            // The state check comes first, so a record that is not a draft is refused without
            // being validated.
            if (system.LifecycleState != LifecycleState.Draft)
                return ActionAvailability.Unavailable(LibraryAction.SubmitForReview, label,
                    "Only a draft can be submitted. This record is " + system.LifecycleState + ".");

            // The same strict validation runs when a draft is approved directly, so submitting and
            // direct approval hold a record to one completeness bar; only error-level problems
            // block it.
            IReadOnlyList<ValidationProblem> problems = TestedSystemValidator.Validate(system, strictForApproval: true);
            if (TestedSystemValidator.HasErrors(problems))
                return ActionAvailability.Unavailable(LibraryAction.SubmitForReview, label,
                    "The record is not complete enough to review: " + Summarise(problems));
            return ActionAvailability.Available(LibraryAction.SubmitForReview, label);
        }

        static ActionAvailability EvaluateDecision(TestedSystem system, string label, bool approving)
        {
            // Approve and Reject share this method but take separate paths, and rejection returns
            // as soon as its state check passes.
            var action = approving ? LibraryAction.Approve : LibraryAction.Reject;

            if (approving)
            {
                // Approval is open only from Draft or PendingReview; a verified record gets its
                // own message and any other state is pointed at a revision.
                if (system.LifecycleState != LifecycleState.Draft
                    && system.LifecycleState != LifecycleState.PendingReview)
                    return ActionAvailability.Unavailable(action, label,
                        system.LifecycleState == LifecycleState.Verified
                            ? "The record is already verified."
                            : "A " + system.LifecycleState + " record cannot be approved. "
                              + "Create a revision to carry its content forward.");
            }
            else
            {
                // Rejection needs only the PendingReview state; it returns before the demo,
                // provenance and evidence checks below, which apply to approval alone.
                if (system.LifecycleState != LifecycleState.PendingReview)
                    return ActionAvailability.Unavailable(action, label,
                        "Only a record awaiting a decision can be rejected. This one is "
                        + system.LifecycleState + ".");
                return ActionAvailability.Available(action, label);
            }

            // Demo data is NEVER verifiable.
            if (system.IsDemoData)
                return ActionAvailability.Unavailable(action, label,
                    "DEMO DATA — NOT FOR CONSTRUCTION. A demo record cannot be verified — it asserts no "
                    + "technical values to verify.");

            // The approval checks run in order demo, AI provenance, evidence, completeness, and
            // the first that fails supplies the refusal, so a demo record citing no evidence is
            // told only that it is demo data.
            if (system.DataProvenance == DataProvenance.AiExtractedUnverified)
                return ActionAvailability.Unavailable(action, label,
                    "AI EXTRACTED — REQUIRES HUMAN VERIFICATION. Confirm each field against the source "
                    + "document before approving.");

            if (system.Evidence.Count == 0)
                return ActionAvailability.Unavailable(action, label,
                    "Nothing to verify against: the record cites no evidence document.");

            // A draft approved directly skips submission, so it meets the completeness check here.
            if (system.LifecycleState == LifecycleState.Draft)
            {
                // Only the draft path validates here; a PendingReview record is approved without
                // this check.
                IReadOnlyList<ValidationProblem> problems = TestedSystemValidator.Validate(system, strictForApproval: true);
                if (TestedSystemValidator.HasErrors(problems))
                    return ActionAvailability.Unavailable(action, label,
                        "The record is not complete enough to approve: " + Summarise(problems));
            }

            return ActionAvailability.Available(action, label);
        }

        static ActionAvailability EvaluateCreateRevision(TestedSystem system, string label)
        {
            if (system.IsDemoData)
                return ActionAvailability.Unavailable(LibraryAction.CreateRevision, label,
                    "Demo records are not revised.");
            // Only a record that can no longer be edited is revised: a draft is refused as
            // editable and a pending record as awaiting a decision, while any other state, such as
            // Verified or Archived, is offered.
            if (system.LifecycleState == LifecycleState.Draft)
                return ActionAvailability.Unavailable(LibraryAction.CreateRevision, label,
                    "A draft is already editable. A revision exists to change a record that cannot be edited.");
            if (system.LifecycleState == LifecycleState.PendingReview)
                return ActionAvailability.Unavailable(LibraryAction.CreateRevision, label,
                    "The record is awaiting a decision. Decide on it, or return it to draft.");
            return ActionAvailability.Available(LibraryAction.CreateRevision, label);
        }

        static ActionAvailability EvaluateArchive(TestedSystem system, string label)
        {
            // Checked before the transition rule so that an archived record gets a plain message
            // instead of the one about undecided records.
            if (system.LifecycleState == LifecycleState.Archived)
                return ActionAvailability.Unavailable(LibraryAction.Archive, label, "The record is already archived.");
            // The same rule the library enforces, stated once.
            if (!TestedSystemLifecycle.CanTransition(system.LifecycleState, LifecycleState.Archived))
                return ActionAvailability.Unavailable(LibraryAction.Archive, label,
                    "A record is archived from Verified or Rejected. This one is " + system.LifecycleState
                  + " — it has not been decided yet, so there is nothing to withdraw.");
            // Reached only when CanTransition allows the move to Archived; the demo flag is not
            // consulted for archiving.
            return ActionAvailability.Available(LibraryAction.Archive, label);
        }

        /// <summary>
        /// Deleting is not archiving.
        ///
        /// Archiving stops a record matching from now on while leaving it in place; removing cannot be undone.
        /// Removing is therefore reachable only through an archived record, which makes it the destructive
        /// step of a two step path rather than a shortcut past it. Records of the global library are never
        /// removed one at a time.
        /// </summary>
        static ActionAvailability EvaluateRemove(TestedSystem system, string label)
        {
            // Scope is tested before state, so a global record is refused even when it is
            // archived.
            if (system.Scope == LibraryScope.Global)
                return ActionAvailability.Unavailable(LibraryAction.Remove, label,
                    "The global library ships with the product and is read-only, so nothing can be removed "
                    + "from it one record at a time. Demo records are cleared together, from Project Settings.");

            // Every state but Archived is refused here, Draft included.
            if (system.LifecycleState != LifecycleState.Archived)
                return ActionAvailability.Unavailable(LibraryAction.Remove, label,
                    "Only an archived record is removed. This one is " + system.LifecycleState + ". "
                  + "Archive it first — withdrawing it from matching is a decision worth taking on its "
                  + "own, and this one cannot be undone.");
            return ActionAvailability.Available(LibraryAction.Remove, label);
        }

        static string Summarise(IReadOnlyList<ValidationProblem> problems)
        {
            var text = new StringBuilder(120);
            int count = 0;
            foreach (ValidationProblem problem in problems)
            {
                // Non-error problems are skipped and errors are joined with semicolons, so errors
                // A and B alongside one warning give "A; B".
                if (!problem.IsError) continue;
                if (count > 0) text.Append("; ");
                text.Append(problem.Message);
                count++;
            }
            // With no errors the fallback text keeps the refusal non-blank, which Unavailable
            // would otherwise reject with an exception.
            return count == 0 ? "no reason recorded" : text.ToString();
        }
    }

    /// <summary>
    /// Whether one action is open, with the reason when it is not.
    ///
    /// <see cref="Refusal"/> is null when <see cref="IsAvailable"/> is true.
    /// </summary>
    public sealed class ActionAvailability
    {
        /// <summary>
        /// Private, so every instance comes from Available or Unavailable, which keeps Refusal null
        /// exactly when IsAvailable is true.
        /// </summary>
        private ActionAvailability(LibraryAction action, string label, bool isAvailable, string refusal)
        {
            Action = action;
            Label = label;
            IsAvailable = isAvailable;
            Refusal = refusal;
        }

        public LibraryAction Action { get; }
        public string Label { get; }
        public bool IsAvailable { get; }
        public string Refusal { get; }

        public static ActionAvailability Available(LibraryAction action, string label) =>
            new ActionAvailability(action, label, true, null);

        public static ActionAvailability Unavailable(LibraryAction action, string label, string refusal)
        {
            // Null, empty and whitespace-only reasons all throw ArgumentException, so every
            // refusal built by the rules above must carry text.
            if (string.IsNullOrWhiteSpace(refusal))
                throw new ArgumentException("A refusal without a reason leaves the user with a dead control "
                    + "and no way to find out why.", "refusal");
            return new ActionAvailability(action, label, false, refusal);
        }

        /// <summary>
        /// A refused action shows its reason in place of the word available, for example "Remove:
        /// Only an archived record is removed..." for a draft.
        /// </summary>
        public override string ToString() =>
            IsAvailable ? Label + ": available" : Label + ": " + Refusal;
    }
}
