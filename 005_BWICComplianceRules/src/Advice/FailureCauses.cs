using System;
using System.Collections.Generic;
using System.Linq;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Advice
{
    /// <summary>
    /// The canonical cause codes the Route to Compliance panel keys on, shared with the
    /// advice catalogue.
    /// <para>Only causes the engine ever emits live here. A string that nothing emits is dead
    /// data, and an action keyed to it would be advice that can never be shown.</para>
    /// </summary>
    public static class FailureCauses
    {
        // ---- Prerequisites: the switch was off, so nothing below applied ----

        /// <summary>A required matching fact (type, dimensions, rating) is missing.</summary>
        public const string ModelDataMissing = "MODEL_DATA_MISSING";

        /// <summary>The library contains no system for this service on this host at all.</summary>
        public const string NoSystemForServiceType = "NO_SYSTEM_FOR_SERVICE_TYPE";

        // ---- Configuration fit: a system exists but its tested ranges do not cover the model ----

        /// <summary>The service size falls outside the candidates' tested range.</summary>
        public const string ServiceSizeOutOfRange = "SERVICE_SIZE_OUT_OF_RANGE";

        /// <summary>No candidate's tested host construction matches the modelled host.</summary>
        public const string HostConstructionNotCovered = "HOST_CONSTRUCTION_NOT_COVERED";

        /// <summary>
        /// These three have no summary, but they are still listed in All and IsKnown accepts them.
        /// </summary>
        public const string AnnularGapOutOfRange     = "ANNULAR_GAP_OUT_OF_RANGE";
        public const string OpeningSizeOutOfRange    = "OPENING_SIZE_OUT_OF_RANGE";
        public const string HostThicknessOutOfRange  = "HOST_THICKNESS_OUT_OF_RANGE";

        /// <summary>The required fire rating exceeds every candidate's tested rating.</summary>
        public const string FireRatingNotCovered = "FIRE_RATING_NOT_COVERED";

        /// <summary>
        /// A fire rating could not be compared, so whether the tested range covers it cannot be
        /// established.
        /// <para>Separate from <see cref="FireRatingNotCovered"/> on purpose: "tested and
        /// insufficient" and "could not be compared" are different faults, and the advice they
        /// generate differs.</para>
        /// </summary>
        public const string FireRatingIndeterminate = "FIRE_RATING_INDETERMINATE";

        /// <summary>No candidate clears the assessment policy's minimum evidence tier.</summary>
        public const string InsufficientEvidence = "INSUFFICIENT_EVIDENCE";

        /// <summary>A covering system's manufacturer is not approved on this project.</summary>
        public const string ManufacturerNotApproved = "MANUFACTURER_NOT_APPROVED";

        /// <summary>Candidates exist but none is documented for more than one service at once.</summary>
        public const string MultiServiceNotCovered = "MULTI_SERVICE_NOT_COVERED";

        /// <summary>Candidates exist but none covers this insulation arrangement.</summary>
        public const string InsulationNotCovered = "INSULATION_NOT_COVERED";

        /// <summary>
        /// The penetration geometry could not be confirmed. That is an input problem, not a
        /// catalogue problem, and the advice for it is specifying and confirming geometry, not
        /// buying a system.
        /// </summary>
        public const string GeometryUnresolved = "GEOMETRY_UNRESOLVED";

        /// <summary>
        /// A criterion was measured against a value the extraction did not read with confidence,
        /// so the comparison may have been made against the wrong figure.
        /// </summary>
        public const string ConfidenceBelowThreshold = "CONFIDENCE_BELOW_THRESHOLD";

        // ---- Evidence standing: a candidate fits the model but is not ready to rely on ----

        /// <summary>A system covers the configuration but is unverified.</summary>
        public const string SystemNotVerified = "SYSTEM_NOT_VERIFIED";

        /// <summary>A candidate is demo data.</summary>
        public const string DemoData = "DEMO_DATA";

        /// <summary>A candidate's evidence is AI-suggested and unconfirmed.</summary>
        public const string AiExtractedUnverified = "AI_EXTRACTED_UNVERIFIED";

        /// <summary>A candidate's evidence is engineering judgement.</summary>
        public const string EngineeringJudgement = "ENGINEERING_JUDGEMENT";

        /// <summary>The project's approval is out of date against the current data set.</summary>
        public const string ApprovalStale = "APPROVAL_STALE";

        /// <summary>A candidate carries no evidence artefact at all.</summary>
        public const string NoEvidence = "NO_EVIDENCE";

        /// <summary>Any other failure, keeping the panel's mapping total.</summary>
        public const string OtherCriterionFailed = "OTHER_CRITERION_FAILED";

        // ---- Not a failure: a match that stands on the project's acceptance ----

        /// <summary>
        /// A covering system matches only because the project accepts values read below the
        /// ruleset's confidence. A match has no advice, so this code is not in <see cref="All"/>.
        /// </summary>
        public const string MatchesTestedSystemLoweredConfidence = "MATCHES_TESTED_SYSTEM_LOWERED_CONFIDENCE";

        /// <summary>Every cause the engine can emit.</summary>
        public static IReadOnlyList<string> All { get; } = new[]
        {
            ModelDataMissing,
            NoSystemForServiceType,
            ServiceSizeOutOfRange,
            HostConstructionNotCovered,
            HostThicknessOutOfRange,
            AnnularGapOutOfRange,
            OpeningSizeOutOfRange,
            FireRatingNotCovered,
            FireRatingIndeterminate,
            InsufficientEvidence,
            ManufacturerNotApproved,
            MultiServiceNotCovered,
            InsulationNotCovered,
            GeometryUnresolved,
            ConfidenceBelowThreshold,
            SystemNotVerified,
            DemoData,
            AiExtractedUnverified,
            EngineeringJudgement,
            ApprovalStale,
            NoEvidence,
            OtherCriterionFailed
        };

        /// <summary>Whether the code is one the engine emits.</summary>
        public static bool IsKnown(string code)
        {
            // A linear scan over about twenty codes, with exact ordinal matching, so a difference
            // in case is unknown.
            foreach (string known in All)
            {
                if (string.Equals(known, code, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
