/*
 * Lists the kinds of document a source record may cite as evidence.
 */
namespace BWICCompliance.Core.Model.Library {
    /// <summary>Types a source record may use.</summary>
    public enum EvidenceDocumentType {
        TestReport,
        ClassificationReport,
        ThirdPartyCertification,
        ManufacturerTechnicalData,
        TechnicalEvaluation,
        EngineeringAssessment,
        /// <summary>
        /// Other is pinned to 99, while the others take 0 to 5 in declaration order.
        /// </summary>
        Other = 99
    }
}
