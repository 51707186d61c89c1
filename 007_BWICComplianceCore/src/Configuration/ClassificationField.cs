namespace BWICCompliance.Core.Configuration {
    /// <summary>Which of a service's fields a condition reads.</summary>
    public enum ClassificationField {
        Category,
        FamilyName,
        TypeName,
        SystemName,
        SystemClassification,
        MaterialName,
        ParameterValue,
        /// <summary>Any of the service's names.</summary>
        AnyName,
        MaterialNameAsSpelt
    }
}
