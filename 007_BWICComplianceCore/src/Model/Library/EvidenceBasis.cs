namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// How the evidence behind a library entry or a finding was produced. Distinct from the document
    /// type.
    /// </summary>
    public enum EvidenceBasis {
        /// <summary>
        /// These state how evidence was produced; the document that carries it is
        /// EvidenceDocumentType.
        /// </summary>
        Tested,
        Classified,
        Certified,
        Assessed,
        /// <summary>A technical evaluation, which is not a certification.</summary>
        TechnicalEvaluation,
        /// <summary>Engineering judgement or site guidance.</summary>
        EngineeringJudgement
    }
}
