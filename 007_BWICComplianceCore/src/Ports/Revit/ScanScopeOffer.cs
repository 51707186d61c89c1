using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What a scan could read in the active document: the active view and whether it can be
    /// scanned, the opening categories with their counts, the links, and the openings themselves.
    /// Nothing in it is a Revit object, so a scope can be judged away from Revit.
    /// </summary>
    public sealed class ScanScopeOffer
    {
        public ScanScopeOffer(
            string? activeViewName,
            bool activeViewIsScannable,
            string? activeViewCaveat,
            IReadOnlyList<ScanCategoryOffer> categories,
            IReadOnlyList<ScanLinkOffer> links,
            IReadOnlyList<ScanOpeningOffer>? openings,
            bool ViewsASectionBox = false)
        {
            ActiveViewName = activeViewName;
            ActiveViewIsScannable = activeViewIsScannable;
            ActiveViewCaveat = activeViewCaveat;
            // A list that was not read is offered as empty, so readers never meet a null list.
            Categories = categories ?? Array.Empty<ScanCategoryOffer>();
            Links = links ?? Array.Empty<ScanLinkOffer>();
            Openings = openings ?? Array.Empty<ScanOpeningOffer>();
            HasSectionBox = ViewsASectionBox;
        }

        /// <summary>The active view's name, or null when there is no active view.</summary>
        public string? ActiveViewName { get; }

        /// <summary>Whether the active view can be scanned (a plan, section or 3D view).</summary>
        public bool ActiveViewIsScannable { get; }

        /// <summary>Why the active view cannot be scanned, or null when it can.</summary>
        public string? ActiveViewCaveat { get; }

        /// <summary>The categories the project's detection rules allow, with their counts.</summary>
        public IReadOnlyList<ScanCategoryOffer> Categories { get; }

        /// <summary>Every link placed in the document, loaded or not.</summary>
        public IReadOnlyList<ScanLinkOffer> Links { get; }

        /// <summary>The elements of the allowed categories; empty when only the sources were read.</summary>
        public IReadOnlyList<ScanOpeningOffer> Openings { get; }

        /// <summary>Whether the active view is cut by a section box, which a scan of that view also keeps to.</summary>
        public bool HasSectionBox { get; }
    }
}
