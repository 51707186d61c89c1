/*
 * Checks the rules of the Core value types through their public results. Lengths must convert,
 * compare and refuse non-numbers; boxes must intersect, bound points and report face and depth
 * extents; planar extents must grow. Free-text fire ratings must parse into minutes, criteria, a
 * confidence and a display string. The Meets cases compare two ratings from the same parser, so
 * they depend on the parsing results checked above them. Each test builds its own values and
 * shares no state, so the tests can run in any order.
 */
using BWICCompliance.Core.Model.Values;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>The rules Core's value types carry: units, box geometry and fire ratings.</summary>
public class ValuesTests
{
    // ---------------------------------------------------------------- Length

    [Theory]
    [InlineData(1.0, 304.8)]
    [InlineData(0.5, 152.4)]
    [InlineData(-2.0, -609.6)]
    public void Length_FromRevitFeet_converts_to_millimetres(double feet, double millimetres)
    {
        // The third argument is precision in decimal places, so 0.5 feet must give 152.4 mm to
        // nine places; negative lengths are converted, not refused.
        Assert.Equal(millimetres, Length.FromRevitFeet(feet).Millimetres, 9);
    }

    /// <summary>
    /// Equality and ordering go by distance whichever factory built the value, so one foot equals
    /// 304.8 mm built directly.
    /// </summary>
    [Fact]
    public void Length_compares_by_distance_and_refuses_non_numbers()
    {
        Assert.True(Length.FromMillimetres(304.8) >= Length.FromRevitFeet(1));
        Assert.True(Length.FromMillimetres(10) > Length.Zero);
        Assert.True(Length.FromMillimetres(-1) < Length.Zero);
        Assert.Equal(Length.FromRevitFeet(1), Length.FromMillimetres(304.8));
        // Both factories refuse NaN and infinity at construction, so no comparison ever meets a
        // non-number.
        Assert.Throws<ArgumentException>(() => Length.FromMillimetres(double.NaN));
        Assert.Throws<ArgumentException>(() => Length.FromRevitFeet(double.PositiveInfinity));
    }

    // ---------------------------------------------------------------- Box3

    private static Box3 Box(double x0, double y0, double z0, double x1, double y1, double z1) =>
        new(new Point3(x0, y0, z0), new Point3(x1, y1, z1));

    [Fact]
    public void Box3_intersects_when_overlapping_or_touching_and_not_when_apart()
    {
        Box3 a = Box(0, 0, 0, 100, 100, 100);
        // Overlap, a shared face and full containment all intersect at zero margin, so touching at
        // the boundary counts.
        Assert.True(a.Intersects(Box(50, 50, 50, 150, 150, 150), Length.Zero));
        Assert.True(a.Intersects(Box(100, 0, 0, 200, 100, 100), Length.Zero));   // shares a face
        Assert.True(a.Intersects(Box(20, 20, 20, 30, 30, 30), Length.Zero));     // inside
        // A 10 mm gap on X alone separates the boxes even though their Y and Z ranges match.
        Assert.False(a.Intersects(Box(110, 0, 0, 200, 100, 100), Length.Zero));  // 10 apart on X
        // Separation on Z alone also rules out intersection, so each axis can decide it.
        Assert.False(a.Intersects(Box(0, 0, 101, 100, 100, 200), Length.Zero));  // apart on Z only
    }

    [Fact]
    public void Box3_margin_reaches_across_a_gap_on_every_axis()
    {
        Box3 a = Box(0, 0, 0, 100, 100, 100);
        Box3 apart = Box(110, 0, 0, 200, 100, 100);
        // A margin equal to the gap bridges it: the 10 mm gap from X=100 to X=110 closes with a 10
        // mm margin but not with 9.9 mm.
        Assert.True(a.Intersects(apart, Length.FromMillimetres(10)));
        Assert.False(a.Intersects(apart, Length.FromMillimetres(9.9)));
        // Swapping the boxes gives the same answer.
        Assert.True(apart.Intersects(a, Length.FromMillimetres(10)));
    }

    [Fact]
    public void Box3_bounding_encloses_every_point_and_refuses_none()
    {
        // Min and Max are taken axis by axis across all points rather than from any one point: X
        // from -1 and 5, Y from -3 and 7, Z from 0 and 9. The centre is their midpoint, (2, 2,
        // 4.5).
        Box3 box = Box3.Bounding(new[] { new Point3(5, -3, 2), new Point3(-1, 7, 0), new Point3(2, 2, 9) });
        Assert.Equal(new Point3(-1, -3, 0), box.Min);
        Assert.Equal(new Point3(5, 7, 9), box.Max);
        Assert.Equal(new Point3(2, 2, 4.5), box.Centre);
        // An empty sequence is refused. A box whose minimum X (10) exceeds its maximum X (0) is
        // refused at construction.
        Assert.Throws<ArgumentException>(() => Box3.Bounding(Array.Empty<Point3>()));
        Assert.Throws<ArgumentException>(() => Box(10, 0, 0, 0, 10, 10));
    }

    [Fact]
    public void Box3_face_is_its_two_largest_sides_and_depth_the_smallest_whatever_the_axes()
    {
        // For 600 by 200 by 300 the face is the two largest sides, 600 and 300, and the depth is
        // the smallest, 200, which lies on Y here.
        Box3 wallOpening = Box(0, 0, 0, 600, 200, 300);
        FaceExtents face = wallOpening.GetFaceExtents();
        Assert.Equal(600, face.Larger.Millimetres, 9);
        Assert.Equal(300, face.Smaller.Millimetres, 9);
        Assert.Equal(200, wallOpening.SmallestExtent().Millimetres, 9);

        // Here depth falls on Z, 150, so no axis is fixed as depth.
        Box3 floorOpening = Box(0, 0, 0, 400, 250, 150);
        Assert.Equal(400, floorOpening.GetFaceExtents().Larger.Millimetres, 9);
        Assert.Equal(150, floorOpening.SmallestExtent().Millimetres, 9);
    }

    [Fact]
    public void PlanarExtent_grows_its_radius_and_keeps_its_core()
    {
        // Growth adds to the radius and leaves the core as it was: 25 and then 5 more gives 30,
        // while CoreMaxX stays 300. Negative growth is refused.
        var duct = new PlanarExtent(0, 0, 300, 200);
        PlanarExtent lagged = duct.GrownBy(25);
        Assert.Equal(25, lagged.Radius, 9);
        Assert.Equal(300, lagged.CoreMaxX, 9);
        Assert.Equal(30, lagged.GrownBy(5).Radius, 9);
        Assert.Throws<ArgumentException>(() => duct.GrownBy(-1));
    }

    // ---------------------------------------------------------------- FireRatingParser

    [Theory]
    [InlineData("EI 120", ParseConfidence.Exact, 120, FireCriteria.Integrity | FireCriteria.Insulation, "EI 120")]
    [InlineData("REI 60", ParseConfidence.Exact, 60, FireCriteria.LoadBearing | FireCriteria.Integrity | FireCriteria.Insulation, "REI 60")]
    [InlineData("E 120 / EI 60", ParseConfidence.Exact, 60, FireCriteria.Integrity | FireCriteria.Insulation, "EI 60 / E 120")]
    [InlineData("-/60/30", ParseConfidence.Exact, 30, FireCriteria.Integrity | FireCriteria.Insulation, "-/60/30")]
    [InlineData("ei120", ParseConfidence.High, 120, FireCriteria.Integrity | FireCriteria.Insulation, "EI 120")]
    [InlineData("EI-90 mins", ParseConfidence.High, 90, FireCriteria.Integrity | FireCriteria.Insulation, "EI 90")]
    [InlineData("EI2 60-Sa", ParseConfidence.High, 60, FireCriteria.Integrity | FireCriteria.Insulation | FireCriteria.Leakage, "EI 60-S")]
    [InlineData("120", ParseConfidence.Medium, 120, FireCriteria.None, "120 min")]
    [InlineData("2 hr", ParseConfidence.Medium, 120, FireCriteria.None, "120 min")]
    [InlineData("1.5 hours", ParseConfidence.Medium, 90, FireCriteria.None, "90 min")]
    [InlineData("FR60", ParseConfidence.Medium, 60, FireCriteria.None, "60 min")]
    [InlineData("Wall rated EI 60 to BS EN 1366-3", ParseConfidence.Low, 60, FireCriteria.Integrity | FireCriteria.Insulation, "EI 60")]
    [InlineData("provides two hours fire resistance", ParseConfidence.Low, 120, FireCriteria.None, "120 min")]
    public void Parser_reads_good_ratings(string text, ParseConfidence confidence, int minutes, FireCriteria criteria, string shown)
    {
        // Every good rating is usable and is not a statement of no rating, and HasStatedCriteria
        // is true exactly when criteria letters were read. Confidence falls with looseness: tidy
        // text is Exact; case, dash or unit noise gives High; bare numbers or hours with no
        // letters give Medium; a rating found inside prose gives Low. A combined "E 120 / EI 60"
        // reads as 60 minutes with EI criteria and is shown insulation-first.
        FireRating rating = FireRatingParser.Parse(text);
        Assert.True(rating.IsUsable);
        Assert.False(rating.StatesNoRating);
        Assert.Equal(confidence, rating.Confidence);
        Assert.Equal(minutes, rating.Minutes);
        Assert.Equal(criteria, rating.Criteria);
        Assert.Equal(criteria != FireCriteria.None, rating.HasStatedCriteria);
        Assert.Equal(shown, rating.ToString());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("   ")]
    [InlineData("fire rated")]
    [InlineData("IE 60")]                       // letters out of order
    [InlineData("WIRE 60")]
    [InlineData("2")]                           // hours or minutes cannot be told
    [InlineData("EI 9999")]
    [InlineData("60 minutes integrity, 30 minutes insulation")]  // two durations, not chosen between
    public void Parser_refuses_malformed_ratings_and_keeps_the_text(string? text)
    {
        // Failure keeps RawValue as given, with null stored as an empty string, and leaves Minutes
        // null. Ambiguous input such as a lone "2" or two different durations fails rather than
        // guessing, and so does the out-of-range "EI 9999".
        FireRating rating = FireRatingParser.Parse(text);
        Assert.False(rating.IsUsable);
        Assert.False(rating.StatesNoRating);
        Assert.Equal(ParseConfidence.Failed, rating.Confidence);
        Assert.Null(rating.Minutes);
        Assert.Equal(text ?? string.Empty, rating.RawValue);
    }

    [Theory]
    [InlineData("N/A")]
    [InlineData("none")]
    [InlineData("Not fire rated")]
    [InlineData("-/-/-")]
    public void Parser_tells_a_statement_of_no_rating_from_an_unreadable_one(string text)
    {
        // Text saying there is no rating is flagged apart from unreadable text, yet it is still
        // not usable as a rating.
        FireRating rating = FireRatingParser.Parse(text);
        Assert.True(rating.StatesNoRating);
        Assert.False(rating.IsUsable);
    }

    [Fact]
    public void Parser_ceiling_caps_confidence_but_never_raises_it()
    {
        // The second argument caps confidence without changing the display: exact "EI 60" drops to
        // Low, and Medium "60" stays Medium under an Exact ceiling.
        Assert.Equal(ParseConfidence.Low, FireRatingParser.Parse("EI 60", ParseConfidence.Low).Confidence);
        Assert.Equal(ParseConfidence.Medium, FireRatingParser.Parse("60", ParseConfidence.Exact).Confidence);
        Assert.Equal("EI 60", FireRatingParser.Parse("EI 60", ParseConfidence.Low).ToString());
    }

    // ---------------------------------------------------------------- FireRating.Meets (Trilean)

    [Theory]
    [InlineData("EI 120", "EI 60", Trilean.True)]
    [InlineData("EI 60", "EI 60", Trilean.True)]
    [InlineData("EI 30", "EI 60", Trilean.False)]         // too short
    [InlineData("E 120", "EI 60", Trilean.False)]         // no insulation classification
    [InlineData("E 120 / EI 60", "E 90", Trilean.True)]
    [InlineData("E 120 / EI 60", "EI 90", Trilean.False)]
    [InlineData("EI 60", "EW 60", Trilean.True)]          // insulation implies radiation
    [InlineData("EI 60", "REI 60", Trilean.True)]         // load-bearing is the wall's own criterion
    [InlineData("-/60/60", "60/60/60", Trilean.True)]     // as is stability
    [InlineData("EI 30", "R 120", Trilean.Indeterminate)] // and is not compared when it is all that is required
    [InlineData("120", "EI 60", Trilean.Indeterminate)]   // a duration alone may not be insulation
    [InlineData("EI 120", "90", Trilean.Indeterminate)]
    [InlineData("30", "EI 60", Trilean.False)]            // shorter whatever its criteria
    [InlineData("EI 60", "garbage", Trilean.Indeterminate)]
    [InlineData("garbage", "EI 60", Trilean.Indeterminate)]
    [InlineData("EI 60", "not rated", Trilean.True)]      // nothing required
    [InlineData("none", "EI 60", Trilean.False)]          // nothing held
    public void Meets_is_true_false_or_indeterminate(string held, string required, Trilean expected)
    {
        // A held duration shorter than the requirement is False whatever its criteria. Otherwise a
        // result needs criteria on both sides, and a bare duration or unreadable text gives
        // Indeterminate. Load-bearing and stability are not compared, and a requirement of R alone
        // stays Indeterminate. A required no-rating is met by anything, while a held no-rating
        // fails a real requirement.
        Assert.Equal(expected, FireRatingParser.Parse(held).Meets(FireRatingParser.Parse(required)));
    }

    [Fact]
    public void Trilean_defaults_to_indeterminate_never_to_an_answer()
    {
        // The enum's default is Indeterminate, so an unset Trilean never reads as a pass or a
        // fail.
        Assert.Equal(Trilean.Indeterminate, default(Trilean));
    }

    [Fact]
    public void FormatCriteria_names_the_criteria_in_words()
    {
        // Combined flags are named in a fixed order, load-bearing first, whatever order they were
        // OR-ed in.
        Assert.Equal("Load-bearing capacity (R)", FireRating.FormatCriteria(FireCriteria.LoadBearing));
        Assert.Equal("Load-bearing capacity (R) and smoke leakage (S)",
            FireRating.FormatCriteria(FireCriteria.Leakage | FireCriteria.LoadBearing));
    }
}
