namespace System.Runtime.CompilerServices {
    /// <summary>Lets the compiler mark <c>init</c> accessors, which netstandard2.0 does not declare.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal static class IsExternalInit { }
}
