using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>Turns a detected candidate into a <see cref="BwicOpening"/>.</summary>
    public sealed class BwicOpeningFactory
    {
        private readonly BwicDetectionSettings _settings;

        public BwicOpeningFactory(BwicDetectionSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Builds an opening from a candidate the detector accepted.
        /// </summary>
        public BwicOpening Create(CandidateElement candidate, DetectionDecision decision)
        {
            if (candidate == null)
            {
                throw new ArgumentNullException(nameof(candidate));
            }

            if (decision == null)
            {
                throw new ArgumentNullException(nameof(decision));
            }

            if (!decision.IsOpening)
            {
                throw new ArgumentException("Cannot build an opening from a rejected candidate.", nameof(decision));
            }

            // The mark is worked out before the dimensions; neither depends on the other.
            string mark = ResolveMark(candidate);
            Dimensions dimensions = ResolveDimensions(candidate);

            return new BwicOpening(
                elementRef: candidate.Ref,
                mark: mark,
                familyName: candidate.FamilyName,
                typeName: candidate.TypeName,
                shape: dimensions.Shape,
                detectionSource: decision.Source,
                detectionRuleId: decision.RuleId,
                width: dimensions.Width,
                height: dimensions.Height,
                diameter: dimensions.Diameter,
                depth: dimensions.Depth,
                provenance: dimensions.Provenance,
                location: candidate.Location ?? (candidate.BoundingBox.HasValue ? (Point3?)candidate.BoundingBox.Value.Centre : null),
                boundingBox: candidate.BoundingBox,
                levelName: candidate.LevelName,
                worksetName: candidate.WorksetName,
                phaseName: candidate.PhaseName,
                designOptionName: candidate.DesignOptionName,
                parameters: MergeParameters(candidate));
        }

        /// <summary>
        /// Resolves a short reference for the opening. The Revit element id is the
        /// fallback because it is always unique, and an opening with no mark would
        /// otherwise collide with every other untagged opening on the list.
        /// </summary>
        internal string ResolveMark(CandidateElement candidate)
        {
            // "<ElementId>" is a configured token, meaning fall back to the element
            // id, which is always unique; an opening with no mark would otherwise
            // collide with every other untagged opening on the list.
            foreach (string parameterName in _settings.OpeningMarkParameters)
            {
                if (string.Equals(parameterName, "<ElementId>", StringComparison.Ordinal))
                {
                    return candidate.Ref.Id.ToString(CultureInfo.InvariantCulture);
                }

                if (candidate.TryGetParameter(parameterName, out string value) && !string.IsNullOrWhiteSpace(value))
                {
                    // A parameter that exists but holds only whitespace is skipped here,
                    // falling through to the next parameter or the element id.
                    return value.Trim();
                }
            }

            return candidate.Ref.Id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Works out the opening's shape and size: a stated diameter or width and
        /// height first, and the bounding box as a fallback where the settings allow it.
        /// </summary>
        internal Dimensions ResolveDimensions(CandidateElement candidate)
        {
            double diameterMm = 0;
            double widthMm = 0;
            double heightMm = 0;
            bool havePair = false;
            bool haveDiameter = false;
            bool haveWidthHeight = false;

            // A configured diameter parameter marks a round hole.
            if (candidate.TryGetFirstParameter(_settings.DiameterParameters, out string diameterValue, out string diameterSource, out _)
                && TryParseMillimetres(diameterValue, out diameterMm)
                && diameterMm > 0)
            {
                haveDiameter = true;
            }

            // Failing that, a parameter whose name holds one of the diameter fragments.
            if (!haveDiameter
                && candidate.TryGetParameterContaining(_settings.DiameterNameFragments, out string fragmentValue, out string fragmentSource, out _)
                && TryParseMillimetres(fragmentValue, out diameterMm)
                && diameterMm > 0)
            {
                haveDiameter = true;
                // The source of the parameter that matched by name fragment replaces the one from
                // the exact-name search.
                diameterSource = fragmentSource;
            }

            bool haveWidth = candidate.TryGetFirstParameter(_settings.WidthParameters, out string widthValue, out string widthSource, out _)
                && TryParseMillimetres(widthValue, out widthMm)
                && widthMm > 0;

            bool haveHeight = candidate.TryGetFirstParameter(_settings.HeightParameters, out string heightValue, out string heightSource, out _)
                && TryParseMillimetres(heightValue, out heightMm)
                && heightMm > 0;

            // Width and height count only as a pair; one without the other is ignored, and the
            // bounding box may be used instead.
            havePair = haveWidth && haveHeight;

            // Both a diameter and a complete pair: the type name decides first, then geometry, and
            // otherwise the opening is left with no size.
            if (haveDiameter && havePair)
            {
                // The family states both a diameter and a width and height. The type's
                // name decides which of them describes the hole.
                Nullable<OpeningShape> statedShape = ShapeFromName(candidate);

                if (statedShape == OpeningShape.Circular)
                {
                    return new Dimensions
                    {
                        Shape = OpeningShape.Circular,
                        Diameter = Length.FromMillimetres(diameterMm),
                        Depth = ResolveDepthParameter(candidate),
                        Provenance = ValueProvenance.FromInstanceParameter(
                            diameterSource,
                            "The type is named as a circular opening, so its width and height were not read as the hole."
                            + " This family states both pairs on every instance.")
                    };
                }

                // Slotted names count as rectangular here. The actual shape is still worked out
                // from the aspect ratio, so a "slot" name on a near-square pair comes out
                // Rectangular.
                if (statedShape == OpeningShape.Rectangular || statedShape == OpeningShape.Slotted)
                {
                    return new Dimensions
                    {
                        Shape = ClassifyRectangle(widthMm, heightMm),
                        Width = Length.FromMillimetres(widthMm),
                        Height = Length.FromMillimetres(heightMm),
                        Depth = ResolveDepthParameter(candidate),
                        Provenance = ValueProvenance.FromInstanceParameter(
                            widthSource + ", " + heightSource,
                            "The type is named as a rectangular opening, so its diameter was not read as the hole."
                            + " This family states both pairs on every instance.")
                    };
                }

                // The name says neither, so the bounding box is compared against both
                // pairs. Where it does not clearly agree with one of them, the opening
                // carries no dimensions rather than a guessed size.
                Preference preferred = PreferFromGeometry(candidate, diameterMm, widthMm, heightMm);

                if (preferred == Preference.Ambiguous)
                {
                    return new Dimensions
                    {
                        Shape = OpeningShape.Unknown,
                        Depth = ResolveDepthParameter(candidate),
                        Provenance = ValueProvenance.FromGeometry(
                            "opening dimensions", "The family states both a diameter (" + Millimetres(diameterMm)
                            + ") and a width and height (" + Millimetres(widthMm) + " x " + Millimetres(heightMm)
                            + "), its name does not say which shape it is, and its geometry does not tell the two apart"
                            + " — so which of them describes the hole could not be established. Naming the type for"
                            + " its shape, or adding the word it uses to the detection settings, resolves it.")
                    };
                }

                // Past the ambiguous case, exactly one of the two flags remains set, so the
                // branches below take only the preferred reading.
                havePair = preferred == Preference.Rectangular;
                haveDiameter = !havePair;
            }

            if (havePair)
            {
                return new Dimensions
                {
                    Shape = ClassifyRectangle(widthMm, heightMm),
                    Width = Length.FromMillimetres(widthMm),
                    Height = Length.FromMillimetres(heightMm),
                    Depth = ResolveDepthParameter(candidate),
                    Provenance = ValueProvenance.FromInstanceParameter(widthSource + ", " + heightSource)
                };
            }

            if (haveDiameter)
            {
                return new Dimensions
                {
                    Shape = OpeningShape.Circular,
                    Diameter = Length.FromMillimetres(diameterMm),
                    Depth = ResolveDepthParameter(candidate),
                    Provenance = ValueProvenance.FromInstanceParameter(diameterSource)
                };
            }

            // The bounding box is used only when no parameter gave a size. Its depth comes from
            // the box, not from the depth parameter.
            if (_settings.InferDimensionsFromBoundingBox && candidate.BoundingBox.HasValue)
            {
                Box3 box = candidate.BoundingBox.Value;
                FaceExtents faces = box.GetFaceExtents();

                return new Dimensions
                {
                    Shape = ClassifyRectangle(faces.Larger.Millimetres, faces.Smaller.Millimetres),
                    Width = faces.Larger,
                    Height = faces.Smaller,
                    Depth = box.SmallestExtent(),
                    Provenance = ValueProvenance.FromGeometry(
                        "bounding box",
                        "No dimension parameters were found; the two largest bounding-box extents were used.")
                };
            }

            return new Dimensions
            {
                Shape = OpeningShape.Unknown,
                Depth = ResolveDepthParameter(candidate),
                Provenance = ValueProvenance.Unknown
            };
        }

        /// <summary>
        /// The family and type names, read as a statement of what kind of opening it is.
        /// Null when no shape word is found, or when the names carry words for shapes
        /// that contradict each other.
        /// </summary>
        internal Nullable<OpeningShape> ShapeFromName(CandidateElement candidate)
        {
            // The words are read against the family and the type both, as separate words.
            string haystack = Normalise(candidate.FamilyName + " " + candidate.TypeName);

            Nullable<OpeningShape> found = null;

            void Consider(IEnumerable<string> words, OpeningShape shape)
            {
                foreach (string word in words)
                {
                    if (string.IsNullOrWhiteSpace(word))
                    {
                        continue;
                    }

                    if (ContainsWord(haystack, Normalise(word)))
                    {
                        if (found == null)
                        {
                            found = shape;
                            // Returning after the first hit means each word list can contribute at
                            // most one match.
                            return;
                        }

                        // A second match that agrees settles on the more specific shape;
                        // a name that states two conflicting shapes states neither.
                        found = found == shape || Agree(found.Value, shape)
                            ? More(found.Value, shape)
                            : OpeningShape.Unknown;
                        return;
                    }
                }
            }

            // Circular words are read first, but because conflicts resolve to Unknown the order
            // only matters for which words are tested, not for the outcome.
            Consider(_settings.CircularTypeNameWords, OpeningShape.Circular);
            Consider(_settings.SlottedTypeNameWords, OpeningShape.Slotted);
            Consider(_settings.RectangularTypeNameWords, OpeningShape.Rectangular);

            return found is null || found == OpeningShape.Unknown ? null : found;
        }

        /// <summary>Whether two shapes describe the same opening, once slotted is understood as a rectangle.</summary>
        private static bool Agree(OpeningShape left, OpeningShape right)
        {
            return (left == OpeningShape.Slotted && right == OpeningShape.Rectangular)
                || (left == OpeningShape.Rectangular && right == OpeningShape.Slotted);
        }

        /// <summary>Which of two agreeing shapes is the truer one — a slotted opening is the more specific name.</summary>
        private static OpeningShape More(OpeningShape left, OpeningShape right)
        {
            return left == OpeningShape.Slotted || right == OpeningShape.Slotted
                ? OpeningShape.Slotted
                : left;
        }

        /// <summary>Tokenised match: "round" matches "Round Door Opening" but not "Around".</summary>
        private static bool ContainsWord(string haystack, string word)
        {
            if (word.Length == 0)
            {
                return false;
            }

            int index = 0;
            // index++ after a rejected hit lets overlapping occurrences be found. For example,
            // "ROUND" inside "AROUND ROUND" is rejected at 1 and accepted at 7.
            while (index <= haystack.Length - word.Length)
            {
                index = haystack.IndexOf(word, index, StringComparison.Ordinal);
                if (index < 0)
                {
                    return false;
                }

                // Only letters are boundaries, so digits touching a word still count as
                // separators: "ROUND" matches in "ROUND150".
                bool leftBoundary = index == 0 || !char.IsLetter(haystack[index - 1]);
                bool rightBoundary = index + word.Length == haystack.Length || !char.IsLetter(haystack[index + word.Length]);

                if (leftBoundary && rightBoundary)
                {
                    return true;
                }

                index++;
            }

            return false;
        }

        /// <summary>Upper-cases and keeps letters and digits, so CamelCase type names match their words.</summary>
        private static string Normalise(string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                builder.Append(char.IsLetterOrDigit(c) ? char.ToUpperInvariant(c) : ' ');
            }

            return builder.ToString();
        }

        /// <summary>Upper-cases and keeps only letters and digits, dropping every separator.</summary>
        private static string Squash(string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c))
                {
                    builder.Append(char.ToUpperInvariant(c));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Compares the bounding box's two larger face extents against the stated
        /// width and height and against the stated diameter, and prefers the pairing
        /// whose relative error is clearly smaller. Without a bounding box, or when
        /// neither is clearly closer, the result is ambiguous.
        /// </summary>
        internal static Preference PreferFromGeometry(
            CandidateElement candidate, double diameterMm, double widthMm, double heightMm)
        {
            if (!candidate.BoundingBox.HasValue)
            {
                return Preference.Ambiguous;
            }

            FaceExtents extents = candidate.BoundingBox.Value.GetFaceExtents();
            double larger = extents.Larger.Millimetres;
            double smaller = extents.Smaller.Millimetres;

            // Errors are summed over both faces. For example, with a 600 x 300 box, width 600,
            // height 300 and diameter 600, the rectangle error is 0 and the circle error is 0 + 1
            // = 1, so the result is Rectangular.
            double rectangleError = Error(larger, Math.Max(widthMm, heightMm))
                + Error(smaller, Math.Min(widthMm, heightMm));
            double circleError = Error(larger, diameterMm) + Error(smaller, diameterMm);

            // The winner has to be ahead by 0.15 in summed relative error; anything closer is
            // reported as Ambiguous.
            double margin = 0.15;
            if (rectangleError < circleError - margin)
            {
                return Preference.Rectangular;
            }

            return circleError < rectangleError - margin ? Preference.Circular : Preference.Ambiguous;
        }

        private static double Error(double measured, double stated)
        {
            if (stated <= 0)
            {
                // A missing stated size counts as a full 100% error rather than dividing by zero.
                return 1;
            }

            // Relative error, so that large and small openings are judged alike.
            return Math.Abs(measured - stated) / stated;
        }

        private static string Millimetres(double value)
        {
            return value.ToString("0.#", CultureInfo.InvariantCulture) + " mm";
        }

        private Length? ResolveDepthParameter(CandidateElement candidate)
        {
            if (candidate.TryGetFirstParameter(_settings.DepthParameters, out string value, out _, out _)
                && TryParseMillimetres(value, out double depthMm))
            {
                return Length.FromMillimetres(depthMm);
            }

            return null;
        }

        private OpeningShape ClassifyRectangle(double aMm, double bMm)
        {
            double larger = Math.Max(aMm, bMm);
            double smaller = Math.Min(aMm, bMm);

            if (smaller <= 0)
            {
                return OpeningShape.Unknown;
            }

            // For example, with a SlotAspectRatio of 3, a 900 x 300 opening (ratio 3) is Slotted
            // and a 600 x 300 opening is Rectangular.
            return larger / smaller >= _settings.SlotAspectRatio
                ? OpeningShape.Slotted
                : OpeningShape.Rectangular;
        }

        /// <summary>
        /// Parses a parameter value into millimetres.
        ///
        /// Revit reports lengths in internal units through the API, but schedules and parameter
        /// values come through as formatted strings ("600", "600 mm", "0' - 6\""). Some models
        /// carry a trailing unit suffix, so we strip a small known set first.
        /// </summary>
        internal static bool TryParseMillimetres(string text, out double millimetres)
        {
            millimetres = 0;

            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            string trimmed = text.Trim();
            double scale = 1.0;

            // Longer suffixes first: "mm" would otherwise be stripped as "m".
            if (trimmed.EndsWith("mm", StringComparison.OrdinalIgnoreCase))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 2).Trim();
            }
            else if (trimmed.EndsWith("cm", StringComparison.OrdinalIgnoreCase))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 2).Trim();
                scale = 10.0;
            }
            else if (trimmed.EndsWith("m", StringComparison.OrdinalIgnoreCase))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 1).Trim();
                scale = 1000.0;
            }
            else if (trimmed.EndsWith("\"", StringComparison.Ordinal))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 1).Trim();
                scale = 25.4;
            }

            if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                && !double.TryParse(trimmed.Replace(".", string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
            {
                return false;
            }

            millimetres = value * scale;
            return true;
        }

        private static IReadOnlyDictionary<string, string> MergeParameters(CandidateElement candidate)
        {
            var merged = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Type values go in first so that instance values with the same name, compared without
            // regard to case, overwrite them.
            foreach (var pair in candidate.TypeParameters)
            {
                merged[pair.Key] = pair.Value;
            }

            // Instance values win where both exist: they are what this particular opening has.
            foreach (var pair in candidate.InstanceParameters)
            {
                merged[pair.Key] = pair.Value;
            }

            return merged;
        }

        internal sealed class Dimensions
        {
            public OpeningShape Shape { get; set; }

            public Length? Width { get; set; }

            public Length? Height { get; set; }

            public Length? Diameter { get; set; }

            public Length? Depth { get; set; }

            public ValueProvenance Provenance { get; set; } = ValueProvenance.Unknown;
        }

        internal enum Preference
        {
            /// <summary>Could not be told apart.</summary>
            Ambiguous,

            Rectangular,

            Circular
        }
    }
}
