namespace System.Runtime.CompilerServices {
    /// <summary>Marks a member whose value must be set at construction.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class RequiredMemberAttribute : Attribute { }

    /// <summary>Names a compiler feature the declaration depends on.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute {
        /// <summary>Creates the attribute naming <paramref name="featureName"/>.</summary>
        public CompilerFeatureRequiredAttribute(string featureName) {
            // Kept only so the compiler can read the feature name back; nothing here acts on it.
            FeatureName = featureName;
        }

        /// <summary>The feature the declaration requires.</summary>
        public string FeatureName { get; }

        /// <summary>Required by the compiler contract; this shim never sets it.</summary>
        public bool IsOptional { get; init; }

        /// <summary>The feature name the compiler emits for <c>required</c> members.</summary>
        public const string RequiredMembers = "RequiredMembers";

        /// <summary>The feature name the compiler emits for <c>ref struct</c> types.</summary>
        public const string RefStructs = "RefStructs";
    }
}
