namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One construction an opening passes through, and how much of its thickness the opening spans.
    /// </summary>
    public sealed class HostCrossing
    {
        public HostCrossing(int index, double spannedMillimetres, double thicknessMillimetres, bool isClearThrough)
        {
            Index = index;
            SpannedMillimetres = spannedMillimetres;
            ThicknessMillimetres = thicknessMillimetres;
            IsClearThrough = isClearThrough;
        }

        /// <summary>The position of the crossed footprint in the list it was found in.</summary>
        public int Index { get; }

        /// <summary>How much of the construction's thickness the opening's box covers.</summary>
        public double SpannedMillimetres { get; }

        /// <summary>The construction's thickness, the vertical extent of its box.</summary>
        public double ThicknessMillimetres { get; }

        /// <summary>True when the opening covers the whole thickness, face to face.</summary>
        public bool IsClearThrough { get; }

        /// <summary>The part of the thickness spanned, from 0 to 1; 0 for a construction with no thickness.</summary>
        public double Fraction => ThicknessMillimetres > 0d ? SpannedMillimetres / ThicknessMillimetres : 0d;
    }
}
