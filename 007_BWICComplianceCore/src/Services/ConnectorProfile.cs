namespace BWICCompliance.Core.Services
{
    using BWICCompliance.Core.Model.Values;

    /// <summary>The outcome of <see cref="ConnectorProfile.Decide"/>: the cross-section a model
    /// connector is sized to. Circular when a positive outer diameter is present; Rectangular when
    /// a positive width and height are; None when nothing is derivable.</summary>
    public readonly struct ConnectorSection
    {
        private ConnectorSection(ServiceFormFactor formFactor, Length? outerDiameter, Length? width, Length? height)
        {
            FormFactor = formFactor;
            OuterDiameter = outerDiameter;
            Width = width;
            Height = height;
        }

        /// <summary>The cross-section form: Circular, Rectangular, or Unknown.</summary>
        public ServiceFormFactor FormFactor { get; }

        /// <summary>The outer diameter for a circular connector; null otherwise.</summary>
        public Length? OuterDiameter { get; }

        /// <summary>The width for a rectangular connector; null otherwise.</summary>
        public Length? Width { get; }

        /// <summary>The height for a rectangular connector; null otherwise.</summary>
        public Length? Height { get; }

        /// <summary>A circular section of the given outer diameter.</summary>
        public static ConnectorSection Circular(Length diameter) =>
            new ConnectorSection(ServiceFormFactor.Circular, diameter, null, null);

        /// <summary>A rectangular section of the given width and height.</summary>
        public static ConnectorSection Rectangular(Length width, Length height) =>
            new ConnectorSection(ServiceFormFactor.Rectangular, null, width, height);

        /// <summary>No derivable cross-section.</summary>
        public static ConnectorSection None { get; } =
            new ConnectorSection(ServiceFormFactor.Unknown, null, null, null);
    }

    /// <summary>Decides the cross-section a model connector is sized to. Circular from a positive
    /// outer diameter; otherwise Rectangular from a positive width and height; otherwise None.</summary>
    public static class ConnectorProfile
    {
        /// <summary>The section of the given <paramref name="outerDiameter"/>,
        /// <paramref name="width"/>, and <paramref name="height"/>.</summary>
        public static ConnectorSection Decide(Length? outerDiameter, Length? width, Length? height)
        {
            // Diameter is checked first, so it wins even when width and height are also positive.
            // A null, zero, negative or NaN diameter fails this pattern and falls through.
            if (outerDiameter is { Millimetres: > 0d })
            {
                return ConnectorSection.Circular(outerDiameter.Value);
            }

            // Both sides must be present and positive. For example, diameter 0 with width 300 and
            // height 200 gives Rectangular 300 x 200, but width 300 with a null height gives None.
            if (width is { Millimetres: > 0d } && height is { Millimetres: > 0d })
            {
                return ConnectorSection.Rectangular(width.Value, height.Value);
            }

            // Reached when no positive diameter and no positive width-and-height pair exist,
            // including when all three inputs are null.
            return ConnectorSection.None;
        }
    }
}
