/*
 * Turns a bound integer into a star grid width, so columns share space in proportion to their
 * counts.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Maps a count onto a star-sized column width.
/// </summary>
public sealed class CountToStarConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not an int, null included, counts as zero, and negatives clamp to
        // zero: -3 gives 0* and 5 gives 5*.
        var count = value is int number ? number : 0;

        return new GridLength(Math.Max(0d, count), GridUnitType.Star);
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException("A width does not convert back to a count.");
}
