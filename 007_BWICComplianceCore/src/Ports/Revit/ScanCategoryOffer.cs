using System;
using BWICCompliance.Core.Configuration;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One opening category a scan could read, with how many elements it holds in the model and how
    /// many of those the active view draws.
    /// </summary>
    public sealed class ScanCategoryOffer
    {
        public ScanCategoryOffer(string categoryName, string displayName, int inModel, int inActiveView)
        {
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                throw new ArgumentException("A category offer needs the category's name.", nameof(categoryName));
            }

            CategoryName = categoryName;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? categoryName : displayName;
            // A count below zero means nothing; it reads as none.
            InModel = Math.Max(0, inModel);
            InActiveView = Math.Max(0, inActiveView);
        }

        /// <summary>The built-in category name the settings store, such as "OST_GenericModel".</summary>
        public string CategoryName { get; }

        /// <summary>The name shown to a person, such as "Generic Model".</summary>
        public string DisplayName { get; }

        /// <summary>How many elements of the category the whole model holds.</summary>
        public int InModel { get; }

        /// <summary>How many of them the active view draws; zero when the view cannot be scanned.</summary>
        public int InActiveView { get; }

        /// <summary>How many elements of the category a scan under <paramref name="coverage"/> would find.</summary>
        public int CountUnder(ScanCoverage coverage)
        {
            return coverage == ScanCoverage.ActiveView ? InActiveView : InModel;
        }
    }
}
