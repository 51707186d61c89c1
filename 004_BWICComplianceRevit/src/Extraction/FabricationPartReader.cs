using System.Globalization;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
///     Reads a fabrication part - a stocked piece of ductwork or pipework - as
///     a cross-section: the sizes from the part's own parameters where they are
///     filled in, and from its connectors where the part does not say. A part
///     that states nothing about its size reads as exactly that, so every rule
///     that needs the size can refuse to run rather than guess at it.
/// </summary>
internal static class FabricationPartReader
{
    // Each size is stated by two built-in parameters; the larger stated value is taken.
    private const BuiltInParameter DiameterParameter = (BuiltInParameter)(-1140912);
    /// <summary>
    /// Each width, height and diameter is read from two parameters and the larger stated value is
    /// kept; zero, empty or non-double values count as unstated.
    /// </summary>
    private const BuiltInParameter SecondDiameterParameter = (BuiltInParameter)(-1140933);
    private const BuiltInParameter WidthParameter = (BuiltInParameter)(-1140929);
    private const BuiltInParameter SecondWidthParameter = (BuiltInParameter)(-1140934);
    private const BuiltInParameter HeightParameter = (BuiltInParameter)(-1140930);
    private const BuiltInParameter SecondHeightParameter = (BuiltInParameter)(-1140935);

    /// <summary>
    ///     The section a fabrication part states, with its insulation.
    /// </summary>
    public readonly struct CrossSection
    {
        private CrossSection(
            ServiceFormFactor formFactor,
            Length? outerDiameter,
            Length? width,
            Length? height,
            InsulationSpec? insulation)
        {
            FormFactor = formFactor;
            OuterDiameter = outerDiameter;
            Width = width;
            Height = height;
            Insulation = insulation;
        }

        public ServiceFormFactor FormFactor { get; }
        public Length? OuterDiameter { get; }
        public Length? Width { get; }
        public Length? Height { get; }
        public InsulationSpec? Insulation { get; }

        /// <summary>
        ///     The part states nothing about its own size, so every rule that
        ///     has to switch rather than shout recognises it as the shape it
        ///     has nothing proved against.
        /// </summary>
        public static CrossSection None =>
            new(ServiceFormFactor.Unknown, null, null, null, null);

        public static CrossSection Circular(Length diameter, InsulationSpec? insulation) =>
            new(ServiceFormFactor.Circular, diameter, null, null, insulation);

        public static CrossSection Rectangular(Length width, Length height, InsulationSpec? insulation) =>
            new(ServiceFormFactor.Rectangular, null, width, height, insulation);

        /// <summary>
        ///     The part states its insulation and nothing else. Kept distinct
        ///     from <see cref="None" />: knowing the sheath is filled in is not
        ///     the same as knowing the part that holds it, and the rule that
        ///     cannot tell the two apart fails far from the cause.
        /// </summary>
        public static CrossSection Wrapped(InsulationSpec? insulation) =>
            new(ServiceFormFactor.Unknown, null, null, null, insulation);

        /// <summary>
        ///     How the part sizes itself, for a line that names it.
        /// </summary>
        public string Describe()
        {
            // A circular section with no diameter falls through to the rectangular wording, which
            // reads "no size stated" when width or height is missing; Wrapped and None therefore
            // describe themselves alike.
            if (FormFactor != ServiceFormFactor.Circular || OuterDiameter is null)
                return Width is null || Height is null
                    ? "no size stated"
                    : Width.Value.Millimetres.ToString("0.#", CultureInfo.InvariantCulture) + " x "
                    + Height.Value.Millimetres.ToString("0.#", CultureInfo.InvariantCulture) + " mm";

            return OuterDiameter.Value.Millimetres.ToString("0.#", CultureInfo.InvariantCulture) + " mm diameter";
        }
    }

    public static CrossSection Read(Element element, IAppLogger logger)
    {
        if (element is not FabricationPart part)
            return CrossSection.None;

        var insulation = ReadInsulation(part, logger);
        var connectors = ReadConnectors(part, logger);

        // The part's own parameters first: where they are filled in they are
        // the part and no estimate. The connectors are the fallback.
        var width = Larger(
            ReadLength(part, WidthParameter),
            ReadLength(part, SecondWidthParameter));
        var height = Larger(
            ReadLength(part, HeightParameter),
            ReadLength(part, SecondHeightParameter));

        var diameter = Larger(
            ReadLength(part, DiameterParameter),
            ReadLength(part, SecondDiameterParameter));

        // A rectangle stated in full by the part's own parameters is taken before the connectors
        // are asked, so stated figures win even when the connectors say the part is round.
        if (width is not null && height is not null)
            return CrossSection.Rectangular(width.Value, height.Value, insulation);

        // A round connector profile makes a stated diameter win over the connectors' diameter. If
        // neither gives one, the part reads as Wrapped, not None, so insulation already read is
        // not lost.
        if (connectors.Shape == ServiceFormFactor.Circular)
        {
            var connectorDiameter = diameter ?? connectors.Diameter;
            return connectorDiameter is null
                ? CrossSection.Wrapped(insulation)
                : CrossSection.Circular(connectorDiameter.Value, insulation);
        }

        // A rectangular connector profile fills only the sides the parameters left empty: a stated
        // width of 400 mm with no stated height takes its height from the connectors.
        if (connectors.Shape == ServiceFormFactor.Rectangular)
        {
            var connectorWidth = width ?? connectors.Width;
            var connectorHeight = height ?? connectors.Height;
            return connectorWidth is null || connectorHeight is null
                ? CrossSection.Wrapped(insulation)
                : CrossSection.Rectangular(connectorWidth.Value, connectorHeight.Value, insulation);
        }

        // Reached only when the connectors decide no shape. Because the same test already ran
        // above, this line cannot return here, and the diameter check below decides.
        if (width is not null && height is not null)
            return CrossSection.Rectangular(width.Value, height.Value, insulation);

        return diameter is null
            // Insulated but unsized: the sheath is known, the part it wraps is
            // not, and the two say different things to a rule that asks.
            ? CrossSection.Wrapped(insulation)
            : CrossSection.Circular(diameter.Value, insulation);
    }

    /// <summary>
    ///     The part's own outer body, when Revit's geometry holds no volume.
    ///     <para>
    ///         Revit draws a fabrication part as a shell, and a shell encloses
    ///         nothing. For a straight part the body is swept back up from its
    ///         section along the line between its two furthest connectors.
    ///         Returns null with the reason the rebuild was refused, for the
    ///         caller to state.
    ///     </para>
    /// </summary>
    public static Solid? BuildOuterEnvelope(Element element, IAppLogger logger,
        IReadOnlyList<Solid>? shells, out string? refusal)
    {
        refusal = null;
        if (element is not FabricationPart part)
            return null;

        try
        {
            // Only straights are rebuilt: the sweep runs along one line between two ends, and that
            // only matches a part with a single axis.
            if (!part.IsAStraight())
            {
                refusal = "it is not a straight - an elbow, a tee or a transition has no single axis to sweep its section along, and a box around a bend is not the bend";
                return null;
            }

            var section = Read(element, logger);
            // Wrapped parts fall under this test too, because their form factor is Unknown. Stated
            // insulation alone does not give a section to sweep.
            if (section.FormFactor == ServiceFormFactor.Unknown)
            {
                refusal = "the part states no cross-section to sweep";
                return null;
            }

            var ends = ReadConnectors(part, logger).Ends;
            // The ends come from a second reading of the connectors, separate from the one inside
            // Read, so the two readings can differ if a connector fails on one call only.
            if (!TryEnds(ends, out var start, out var finish))
            {
                refusal = "fewer than two of its connectors state a position, so there are no ends to sweep between";
                return null;
            }

            var along = finish.Origin.Subtract(start.Origin);
            var length = along.GetLength();
            // 0.00328 ft is about 1 mm (1 / 304.8). Ends closer than that give a direction too
            // short to normalise reliably.
            if (length < 0.00328) // a millimetre, in feet
            {
                refusal = "its two ends are less than a millimetre apart, so there is no direction to sweep along";
                return null;
            }

            along = along.Normalize();
            IList<CurveLoop> section2d;
            if (section.FormFactor == ServiceFormFactor.Circular)
            {
                // A circle needs no orientation, so any two axes perpendicular to the sweep
                // direction will do; the connector frame is not needed here.
                var (across, up) = Perpendiculars(along);
                // The diameter is known to be non-null: Read only returns a Circular form factor
                // with a diameter set.
                section2d = Circle(start.Origin, across, up,
                    Feet(section.OuterDiameter!.Value) / 2.0);
            }
            else
            {
                var frame = start.Frame;
                // A rectangle needs the connector frame. Without it there is no known rotation
                // about the axis, and a 600 x 300 duct could be swept as 300 x 600.
                if (frame?.BasisX is null || frame.BasisY is null)
                {
                    // The connector does not state which way round its own
                    // section sits, so the rebuild is refused rather than
                    // swept round the wrong axis.
                    refusal = "its connectors do not state which way round it sits, so any body built for it would be the right size at the wrong orientation";
                    logger.Info($"The outer envelope of fabrication part {element.UniqueId} was not rebuilt: its connectors do not state which way round it sits, so any body built for it would be the right size at the wrong orientation.");
                    return null;
                }

                var across = frame.BasisX;
                var up = frame.BasisY;
                // The two sizes are taken from the part's own shell where it
                // can be measured, with the size the model states named beside
                // it; otherwise from the connector's own section.
                if (TryMeasure(shells, start.Origin, across, up,
                        out var centreAcross, out var centreUp, out var sectionWidth,
                        out var sectionHeight))
                {
                    // The rectangle is centred on the shell's own measured centre, not on the
                    // joint. This way an off-centre connector origin does not shift the body away
                    // from the shell.
                    section2d = Rectangle(
                        start.Origin.Add(across.Multiply(centreAcross)).Add(up.Multiply(centreUp)),
                        across, up, sectionWidth, sectionHeight);
                    // The measured sizes replace the stated ones in the body. Both are logged so
                    // that any disagreement shows up in the log.
                    logger.Info($"The outer envelope of fabrication part {element.UniqueId} was measured from its own shell as {Millimetres(sectionWidth)} by {Millimetres(sectionHeight)} across the part's own axes. The model states {section.Describe()}; where the two differ it is the measurement that is used, because a stated figure does not say which way round the part sits.");
                }
                else if (start.WidthFeet > 0 && start.HeightFeet > 0)
                {
                    // This fallback is centred on the joint and uses the start connector's own
                    // size, not the largest size across all connectors.
                    section2d = Rectangle(start.Origin, across, up,
                        start.WidthFeet, start.HeightFeet);
                }
                else
                {
                    refusal = "neither its shell nor its connectors state a cross-section that could be placed on the part's own axes";
                    logger.Info($"The outer envelope of fabrication part {element.UniqueId} was not rebuilt: neither its shell nor its connectors state a cross-section that could be placed on the part's own axes.");
                    return null;
                }
            }

            // The section loops lie in the plane through the start joint, perpendicular to the
            // sweep direction. The extrusion therefore runs exactly the distance to the far end.
            var envelope = GeometryCreationUtilities.CreateExtrusionGeometry(section2d, along, length);
            // A zero or negative volume is refused here too, so a caller never gets a body that
            // encloses nothing, which is the case this method exists to replace.
            if (envelope is null || envelope.Volume <= 0)
            {
                refusal = "the swept body Revit produced encloses no volume";
                return null;
            }

            logger.Info($"The outer envelope of fabrication part {element.UniqueId} was rebuilt from the size the model states ({section.Describe()}): the part's own body encloses no volume - Revit draws it as a shell, faces with nothing inside them. Only the outside surface is used by any check, so this is the same measurement taken from the stated figures.");
            return envelope;
        }
        catch (ApplicationException exception)
        {
            refusal = "Revit refused: " + exception.Message;
            logger.Info($"The outer envelope of fabrication part {element.UniqueId} could not be rebuilt: {exception.Message}");
            return null;
        }
        catch (InvalidOperationException exception)
        {
            refusal = "Revit refused: " + exception.Message;
            logger.Info($"The outer envelope of fabrication part {element.UniqueId} could not be rebuilt: {exception.Message}");
            return null;
        }
    }

    /// <summary>
    /// One joint's position, frame and rectangular size. For a round connector both sizes stay
    /// zero.
    /// </summary>
    private readonly struct End(XYZ origin, Transform? frame, double widthFeet, double heightFeet)
    {
        /// <summary>
        ///     Where the joint sits.
        /// </summary>
        public XYZ Origin { get; } = origin;

        /// <summary>
        ///     The connector's own coordinate system, which states which way
        ///     round the section sits. Null where it could not be read.
        /// </summary>
        public Transform? Frame { get; } = frame;

        /// <summary>
        ///     The section as a rectangular connector carries it, in feet along
        ///     the connector's own BasisX and BasisY; zero where it states none.
        /// </summary>
        public double WidthFeet { get; } = widthFeet;

        /// <summary>
        /// Zero where the connector states no height, as with WidthFeet.
        /// </summary>
        public double HeightFeet { get; } = heightFeet;
    }

    /// <summary>
    ///     The two joints furthest apart, taken as the part's ends, however
    ///     many joints it is described with.
    /// </summary>
    private static bool TryEnds(IReadOnlyList<End> ends, out End start, out End finish)
    {
        start = default;
        finish = default;
        var length = 0.0;
        var found = false;
        for (var first = 0; first < ends.Count; first++)
        for (var second = first + 1; second < ends.Count; second++)
        {
            var distance = ends[first].Origin.DistanceTo(ends[second].Origin);
            // Starting from 0 with a strict greater-than means that coincident joints never count.
            // If every joint shares one position, the method returns false.
            if (distance <= length)
                continue;

            length = distance;
            start = ends[first];
            finish = ends[second];
            found = true;
        }

        return found;
    }

    private static (XYZ Across, XYZ Up) Perpendiculars(XYZ axis)
    {
        // The reference axis is switched when the sweep is close to vertical. Otherwise the cross
        // product with Z would be near zero and normalising it would fail.
        var reference = Math.Abs(axis.DotProduct(XYZ.BasisZ)) > 0.9 ? XYZ.BasisX : XYZ.BasisZ;
        var across = axis.CrossProduct(reference).Normalize();
        // The second axis is built from the first, so the pair stays at right angles to each other
        // and to the sweep axis.
        return (across, axis.CrossProduct(across).Normalize());
    }

    /// <summary>
    /// The circle is built as two half-arcs because CurveLoop.Create needs a closed chain of bound
    /// curves, and a single arc cannot close on itself.
    /// </summary>
    private static IList<CurveLoop> Circle(XYZ centre, XYZ across, XYZ up, double radius) =>
    [
        CurveLoop.Create(new List<Curve>
        {
            Arc.Create(centre, radius, 0, Math.PI, across, up),
            Arc.Create(centre, radius, Math.PI, Math.PI * 2, across, up)
        })
    ];

    private static IList<CurveLoop> Rectangle(XYZ centre, XYZ across, XYZ up,
        double width, double height)
    {
        // These are half-extents, so the corners sit symmetrically about the centre: a 2 ft width
        // puts the sides 1 ft either side of the centre.
        var a = across.Multiply(width / 2.0);
        var b = up.Multiply(height / 2.0);
        var lowerLeft = centre.Subtract(a).Subtract(b);
        var lowerRight = centre.Add(a).Subtract(b);
        var upperRight = centre.Add(a).Add(b);
        var upperLeft = centre.Subtract(a).Add(b);

        return
        [
            CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(lowerLeft, lowerRight),
                Line.CreateBound(lowerRight, upperRight),
                Line.CreateBound(upperRight, upperLeft),
                Line.CreateBound(upperLeft, lowerLeft)
            })
        ];
    }

    /// <summary>
    ///     The section read off the part's own shell: its extremes on the part's
    ///     own across and up axes, measured from the joint. Returns false rather
    ///     than throwing for a part that states no shell, or whose shell will
    ///     not tessellate.
    /// </summary>
    private static bool TryMeasure(IReadOnlyList<Solid>? shells, XYZ origin, XYZ across, XYZ up,
        out double centreAcross, out double centreUp, out double widthFeet, out double heightFeet)
    {
        centreAcross = 0;
        centreUp = 0;
        widthFeet = 0;
        heightFeet = 0;

        if (shells is null || shells.Count == 0)
            return false;

        var minAcross = double.MaxValue;
        var maxAcross = double.MinValue;
        var minUp = double.MaxValue;
        var maxUp = double.MinValue;
        var found = false;

        try
        {
            foreach (var shell in shells)
            {
                if (shell?.Edges is null)
                    continue;

                foreach (Edge edge in shell.Edges)
                {
                    var points = edge?.AsCurve()?.Tessellate();
                    if (points is null)
                        continue;

                    foreach (var point in points)
                    {
                        if (point is null)
                            continue;

                        // Each point is projected onto the two section axes only. Its distance
                        // along the sweep is ignored, so a point anywhere along the straight adds
                        // to the section.
                        var relative = point.Subtract(origin);
                        var a = relative.DotProduct(across);
                        var u = relative.DotProduct(up);
                        minAcross = Math.Min(minAcross, a);
                        maxAcross = Math.Max(maxAcross, a);
                        minUp = Math.Min(minUp, u);
                        maxUp = Math.Max(maxUp, u);
                        found = true;
                    }
                }
            }
        }
        catch (ApplicationException)
        {
            return false;
        }

        if (!found)
            return false;

        widthFeet = maxAcross - minAcross;
        heightFeet = maxUp - minUp;

        // A section with no extent along one of its own axes is not a section
        // at all, and sweeping it would hand downstream a body with no volume
        // of its own - the exact failure this rebuild exists to avoid.
        if (widthFeet < 0.00328 || heightFeet < 0.00328)
            return false;

        // Centres are offsets from the joint along the two axes; a shell running from -0.5 to 1.5
        // ft across has a centre at +0.5.
        centreAcross = (minAcross + maxAcross) / 2.0;
        centreUp = (minUp + maxUp) / 2.0;
        return true;
    }

    private static string Millimetres(double feet) =>
        (feet * Length.MillimetresPerFoot).ToString("0.#", CultureInfo.InvariantCulture) + " mm";

    private static double Feet(Length length) =>
        length.Millimetres / Length.MillimetresPerFoot;

    /// <summary>
    ///     The part's connectors, taken as one section, with the position of
    ///     each joint.
    /// </summary>
    private readonly struct Connectors(
        ServiceFormFactor shape,
        Length? diameter,
        Length? width,
        Length? height,
        List<End> ends)
    {
        public ServiceFormFactor Shape { get; } = shape;
        public Length? Diameter { get; } = diameter;
        public Length? Width { get; } = width;
        public Length? Height { get; } = height;
        public List<End> Ends { get; } = ends;

        /// <summary>
        ///     A part whose connectors could not be reached: nothing to take and
        ///     no ends to sweep between.
        /// </summary>
        public static Connectors None =>
            new(ServiceFormFactor.Unknown, null, null, null, []);
    }

    private static Connectors ReadConnectors(FabricationPart part, IAppLogger logger)
    {
        ConnectorSet? connectors;
        try
        {
            connectors = part.ConnectorManager?.Connectors;
        }
        catch (ApplicationException exception)
        {
            logger.Info($"The connectors of fabrication part {part.UniqueId} could not be reached: {exception.Message}");
            return Connectors.None;
        }

        if (connectors is null)
            return Connectors.None;

        var diameterFeet = 0.0;
        var widthFeet = 0.0;
        var heightFeet = 0.0;
        var ends = new List<End>();
        // The sizes kept are the largest over all connectors. Each end still keeps its own width
        // and height for the rectangular fallback.
        foreach (Connector connector in connectors)
        {
            if (connector is null)
                continue;

            // Reset for each connector, so a round connector or a failed size read records zero
            // size on its end, never the previous connector's values.
            var connectorWidth = 0.0;
            var connectorHeight = 0.0;
            try
            {
                if (connector.Shape == ConnectorProfileType.Round)
                {
                    diameterFeet = Math.Max(diameterFeet, connector.Radius * 2.0);
                }
                else if (connector.Shape == ConnectorProfileType.Rectangular)
                {
                    connectorWidth = connector.Width;
                    connectorHeight = connector.Height;
                    widthFeet = Math.Max(widthFeet, connectorWidth);
                    heightFeet = Math.Max(heightFeet, connectorHeight);
                }
            }
            catch (ApplicationException)
            {
                // A connector whose size cannot be asked for is skipped on its
                // own rather than costing every other connector on the part
                // their reading too.
            }

            // Its own guarded read, so a connector whose stated size would not
            // come back still contributes its position.
            try
            {
                // The position is read in a separate guard, so a failed size read above does not
                // drop this joint as an end.
                if (connector.Origin is { } origin)
                    ends.Add(new End(origin, Frame(connector), connectorWidth, connectorHeight));
            }
            catch (ApplicationException)
            {
            }
        }

        // Zero sizes are passed on as null so the profile decision treats them as unstated, not as
        // zero-sized.
        var shape = ConnectorProfile.Decide(
            diameterFeet > 0 ? Length.FromRevitFeet(diameterFeet) : null,
            widthFeet > 0 ? Length.FromRevitFeet(widthFeet) : null,
            heightFeet > 0 ? Length.FromRevitFeet(heightFeet) : null);

        return shape.FormFactor == ServiceFormFactor.Unknown
            ? new Connectors(ServiceFormFactor.Unknown, null, null, null, ends)
            : new Connectors(shape.FormFactor, shape.OuterDiameter, shape.Width, shape.Height, ends);
    }

    /// <summary>
    ///     The connector's coordinate system, read on its own, so a connector
    ///     whose CoordinateSystem cannot be read still keeps its position.
    /// </summary>
    private static Transform? Frame(Connector connector)
    {
        try
        {
            return connector.CoordinateSystem;
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    private static InsulationSpec? ReadInsulation(FabricationPart part, IAppLogger logger)
    {
        try
        {
            // An uninsulated part is stated outright with NotApplicable continuity, so that case stays
            // distinct from a null result, which means the insulation could not be read.
            if (!part.HasInsulation)
                return new InsulationSpec(
                    InsulationKind.None,
                    null,
                    null,
                    InsulationContinuity.NotApplicable,
                    ValueProvenance.FromBuiltInParameter("the fabrication part states it is not insulated"),
                    false);

            // An insulated part with zero thickness keeps its Unknown kind but has a null
            // thickness, so rules that need the depth can refuse.
            var thicknessFeet = part.InsulationThickness;
            return new InsulationSpec(
                InsulationKind.Unknown,
                part.InsulationType,
                thicknessFeet > 0 ? Length.FromRevitFeet(thicknessFeet) : null,
                InsulationContinuity.Unknown,
                ValueProvenance.FromBuiltInParameter("fabrication part insulation thickness"),
                true);
        }
        catch (ApplicationException exception)
        {
            // A read failure returns null, not an uninsulated spec, so an unreadable part is never
            // reported as bare.
            logger.Warn($"The insulation of fabrication part {part.UniqueId} could not be read: {exception.Message}");
            return null;
        }
    }

    private static Length? ReadLength(Element element, BuiltInParameter parameter)
    {
        var stored = element.get_Parameter(parameter);
        if (stored is null || !stored.HasValue || stored.StorageType != StorageType.Double)
            return null;

        var feet = stored.AsDouble();
        return feet > 0 ? Length.FromRevitFeet(feet) : null;
    }

    private static Length? Larger(Length? first, Length? second) =>
        first is null ? second : second is null ? first : first.Value.Millimetres >= second.Value.Millimetres ? first : second;
}
