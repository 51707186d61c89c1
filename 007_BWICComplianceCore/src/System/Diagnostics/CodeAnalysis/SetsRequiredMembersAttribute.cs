namespace System.Diagnostics.CodeAnalysis {
    /// <summary>
    /// Marks a constructor that initialises <c>required</c> members. The compiler demands the attribute be
    /// present whenever such a constructor exists, and it does not ship with .NET Standard 2.0.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, Inherited = false, AllowMultiple = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class SetsRequiredMembersAttribute : Attribute { }
}
