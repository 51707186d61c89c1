using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// The outcome of one criterion against one system: the verdict, the two values compared,
    /// why, and how sure the weaker of the two readings was. Immutable; a copy is made to restate
    /// a check for a particular service or to drop its subject.
    /// </summary>
    public sealed class CheckOutcome {
        /// <param name="criterionId">The criterion's id.</param>
        /// <param name="label">The criterion's label.</param>
        /// <param name="verdict">The verdict.</param>
        /// <param name="modelValue">What the model said, as shown.</param>
        /// <param name="systemValue">What the documentation said, as shown.</param>
        /// <param name="message">Why the check came out as it did.</param>
        /// <param name="reasonCode">The failure cause code the criterion reports under, or null.</param>
        /// <param name="confidence">How sure the weaker of the two readings was.</param>
        /// <param name="specRowId">The documented row the system value came from, or null.</param>
        /// <param name="modelPath">The model path the criterion read, or null.</param>
        /// <param name="subject">What in the opening the check was made of, or null.</param>
        public CheckOutcome(
            string criterionId,
            string? label,
            CheckVerdict verdict,
            string? modelValue,
            string? systemValue,
            string? message,
            string? reasonCode,
            ParseConfidence confidence,
            string? specRowId,
            string? modelPath,
            string? subject = null) {
            CriterionId = criterionId ?? throw new ArgumentNullException(nameof(criterionId));
            Label = label;
            Verdict = verdict;
            ModelValue = modelValue;
            SystemValue = systemValue;
            Message = message;
            ReasonCode = reasonCode;
            Confidence = confidence;
            SpecRowId = specRowId;
            ModelPath = modelPath;
            Subject = subject;
        }

        /// <summary>A check that held.</summary>
        public static CheckOutcome Pass(string criterionId, string? label, string? modelValue, string? systemValue,
            string? message, string? reasonCode, ParseConfidence confidence = ParseConfidence.Exact,
            string? specRowId = null, string? modelPath = null) {
            return new CheckOutcome(criterionId, label, CheckVerdict.Pass, modelValue, systemValue, message,
                reasonCode, confidence, specRowId, modelPath);
        }

        /// <summary>A check that did not hold.</summary>
        public static CheckOutcome Fail(string criterionId, string? label, string? modelValue, string? systemValue,
            string? message, string? reasonCode, ParseConfidence confidence = ParseConfidence.Exact,
            string? specRowId = null, string? modelPath = null) {
            return new CheckOutcome(criterionId, label, CheckVerdict.Fail, modelValue, systemValue, message,
                reasonCode, confidence, specRowId, modelPath);
        }

        /// <summary>A check that could not be answered from what is known.</summary>
        public static CheckOutcome Indeterminate(string criterionId, string? label, string? modelValue, string? systemValue,
            string? message, string? reasonCode, ParseConfidence confidence = ParseConfidence.Exact,
            string? specRowId = null, string? modelPath = null) {
            return new CheckOutcome(criterionId, label, CheckVerdict.Indeterminate, modelValue, systemValue, message,
                reasonCode, confidence, specRowId, modelPath);
        }

        /// <summary>A criterion that does not apply to this opening; nothing was compared.</summary>
        public static CheckOutcome NotApplicable(string criterionId, string? label, string? message, string? reasonCode,
            string? modelPath = null) {
            return new CheckOutcome(criterionId, label, CheckVerdict.NotApplicable, null, null, message,
                reasonCode, ParseConfidence.Exact, null, modelPath);
        }

        /// <summary>The criterion's id.</summary>
        public string CriterionId { get; }

        /// <summary>The criterion's label.</summary>
        public string? Label { get; }

        /// <summary>The verdict.</summary>
        public CheckVerdict Verdict { get; }

        /// <summary>What the model said, as shown, or null when nothing was compared.</summary>
        public string? ModelValue { get; }

        /// <summary>What the documentation said, as shown, or null when nothing was compared.</summary>
        public string? SystemValue { get; }

        /// <summary>Why the check came out as it did.</summary>
        public string? Message { get; }

        /// <summary>The failure cause code the criterion reports under, or null.</summary>
        public string? ReasonCode { get; }

        /// <summary>How sure the weaker of the two readings was.</summary>
        public ParseConfidence Confidence { get; }

        /// <summary>The documented row the system value came from, or null.</summary>
        public string? SpecRowId { get; }

        /// <summary>The model path the criterion read, or null.</summary>
        public string? ModelPath { get; }

        /// <summary>What in the opening the check was made of, or null when it speaks of the whole opening.</summary>
        public string? Subject { get; }

        /// <summary>
        /// Whether the check stands between the system and the opening: it failed, or it could not
        /// be answered. A check that did not apply blocks nothing.
        /// </summary>
        public bool Blocks => Verdict == CheckVerdict.Fail || Verdict == CheckVerdict.Indeterminate;
    }
}
