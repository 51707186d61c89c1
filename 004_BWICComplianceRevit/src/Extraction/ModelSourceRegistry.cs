/*
 * Holds the documents a scan reads, keyed by source key, alongside an ordered list of every
 * registered entry and the subset that is searched. Reset rebuilds all three together, so lookups
 * and lists stay in step, and TryGet resolves a source to its entry. Each Entry pairs a document
 * with its transform, visibility and purpose, from which it derives whether it needs moving and
 * whether it is searched.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// The documents a scan reads from, and how each one has to be read.
/// </summary>
internal sealed class ModelSourceRegistry
{
    /// <summary>
    /// Keys compare ordinally, so keys differing only in case are separate entries.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);
    private readonly List<Entry> _known = [];
    private readonly List<Entry> _searched = [];

    public IReadOnlyList<Entry> Searched => _searched;
    public IReadOnlyList<Entry> Known => _known;

    public void Reset(IReadOnlyList<Entry> entries) {
        _entries.Clear();
        _known.Clear();
        _searched.Clear();
        foreach (var entry in entries) {
            // On a duplicate key the later entry replaces the earlier here, yet both stay in Known
            // and, if searched, in Searched.
            _entries[entry.Source.Key] = entry;
            _known.Add(entry);
            if (entry.IsSearched) _searched.Add(entry);
        }
    }

    public bool TryGet(ModelSource? source, out Entry entry)
    {
        // A null source yields a default entry whose Document and Transform are null, so callers
        // must check the result first.
        if (source is null) { entry = default; return false; }
        return _entries.TryGetValue(source.Key, out entry);
    }

    public void Clear() { _entries.Clear(); _known.Clear(); _searched.Clear(); }

    internal readonly struct Entry
    {
        public Entry(ModelSource source, Document document, Transform transform,
            ViewVisibility? visibility = null, ScanPurpose purpose = ScanPurpose.Both)
        {
            Source = source;
            Document = document;
            Transform = transform;
            // Without a visibility, the entry reads the whole of its document.
            Visibility = visibility ?? ViewVisibility.WholeModel(document);
            Purpose = purpose;
        }

        public ModelSource Source { get; }
        public Document Document { get; }
        public Transform Transform { get; }

        /// <summary>
        /// A null transform counts the same as identity: the geometry is used where it lies.
        /// </summary>
        public bool NeedsTransform => Transform is not null && !Transform.IsIdentity;

        /// <summary>Which parts of the scan read this model.</summary>
        public ScanPurpose Purpose { get; }

        /// <summary>What of this model the scan looks at.</summary>
        public ViewVisibility Visibility { get; }

        public bool ReadsHosts => (Purpose & ScanPurpose.Hosts) != 0;
        public bool ReadsServices => (Purpose & ScanPurpose.Services) != 0;

        /// <summary>
        /// For example, Purpose Hosts with a visibility that reads nothing is not searched, though
        /// the entry still appears in Known.
        /// </summary>
        public bool IsSearched => Purpose != ScanPurpose.None && !Visibility.ReadsNothing;
    }
}
