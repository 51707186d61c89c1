using System;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One linked model placed in the active document, as a scan could read it.
    /// </summary>
    public sealed class ScanLinkOffer
    {
        public ScanLinkOffer(string key, string displayName, bool isLoaded, bool isVisibleInActiveView, string? viewVisibilityNote)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("A link offer needs the placement's key.", nameof(key));
            }

            Key = key;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? key : displayName;
            IsLoaded = isLoaded;
            IsVisibleInActiveView = isVisibleInActiveView;
            ViewVisibilityNote = viewVisibilityNote;
        }

        /// <summary>The link placement's unique id, which the scan scope saves the choice under.</summary>
        public string Key { get; }

        /// <summary>The link's name as shown to a person.</summary>
        public string DisplayName { get; }

        /// <summary>Whether the link is loaded in this session; nothing in an unloaded link can be read.</summary>
        public bool IsLoaded { get; }

        /// <summary>Whether the active view shows the link at all.</summary>
        public bool IsVisibleInActiveView { get; }

        /// <summary>What the active view's display of the link means for a scan, or null when there is nothing to say.</summary>
        public string? ViewVisibilityNote { get; }
    }
}
