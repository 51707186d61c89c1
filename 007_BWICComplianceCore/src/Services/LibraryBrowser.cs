/*
 * Filters a list of tested systems, sorts the survivors and wraps them with counts into a view
 * that can describe itself. Browse passes each record through Matches, sorts the kept records by
 * the chosen key, and hands the original count and the filter to LibraryView. Matches applies
 * every criterion in turn and stops at the first one that fails, so the criteria are ANDed. Within
 * a list criterion any one listed value is enough. Host and service criteria look at the record's
 * host and service specs, fire ratings go through FireRatingParser, and sizes go through a
 * service's governing dimension.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Filters and views the tested-details library.
    ///
    /// Everything here is derivable from what was typed: which products, which
    /// host kinds, which fire ratings, which service forms, which materials, which
    /// sizes. No mark, no certification authority, no inference. A record that
    /// keeps a value out of consideration — a size with no direction, a rating that
    /// was never written — keeps it out of a result too.
    ///
    /// This service only selects records. `TestedSystemResolver` decides what they
    /// mean.
    /// </summary>
    public static class LibraryBrowser
    {
        /// <summary>
        /// The input list is left as it is; the view holds a new list. TotalAvailable counts every
        /// input record, including those dropped by the default demo and archive flags. For
        /// example, 10 records with 3 archived and a default filter give 7 shown and 3 hidden.
        /// </summary>
        public static LibraryView Browse(
            IReadOnlyList<TestedSystem> systems,
            LibraryFilter filter,
            LibrarySort sort = LibrarySort.SystemReference,
            bool descending = false)
        {
            if (systems == null) throw new ArgumentNullException(nameof(systems));
            if (filter == null) throw new ArgumentNullException(nameof(filter));

            // Records are kept in input order here; Sort then reorders them.
            var result = new List<TestedSystem>();
            foreach (var system in systems)
            {
                if (Matches(system, filter))
                {
                    result.Add(system);
                }
            }

            // Sorting runs after filtering, so only kept records are compared.
            Sort(result, sort, descending);
            return new LibraryView(result, systems.Count, filter);
        }

        /// <summary>
        /// Whether a record belongs in the view at all.
        ///
        /// An archived record is hidden by default; it is still there and still
        /// exportable. An empty filter is not an empty result: an absent criterion
        /// does not exclude, it simply does not narrow.
        /// </summary>
        public static bool Matches(TestedSystem system, LibraryFilter filter)
        {
            if (system == null) throw new ArgumentNullException(nameof(system));
            if (filter == null) throw new ArgumentNullException(nameof(filter));

            // IncludeDemoData defaults to true and IncludeArchived to false, so by default demo
            // records show and archived ones do not.
            if (!filter.IncludeDemoData && system.IsDemoData)
            {
                return false;
            }

            // This runs before the LifecycleStates test. Listing Archived in LifecycleStates does
            // not bring archived records back unless IncludeArchived is also set.
            if (!filter.IncludeArchived && system.LifecycleState == LifecycleState.Archived)
            {
                return false;
            }

            // For every list criterion, an empty list does not narrow the result. A non-empty list
            // requires the record's value to equal one of its entries.
            if (filter.LifecycleStates.Count > 0
                && !Contains(filter.LifecycleStates, system.LifecycleState))
            {
                return false;
            }

            if (filter.EvidenceBases.Count > 0
                && !Contains(filter.EvidenceBases, system.EvidenceBasis))
            {
                return false;
            }

            // Manufacturer ids are compared ordinally, ignoring case.
            if (filter.ManufacturerIds.Count > 0
                && !ContainsText(filter.ManufacturerIds, system.ManufacturerId))
            {
                return false;
            }

            // Only one of the record's products has to be listed. A record with no products fails
            // any non-empty product filter.
            if (filter.ProductIds.Count > 0 && !AnyProduct(system, filter.ProductIds))
            {
                return false;
            }

            if (filter.Scopes.Count > 0 && !Contains(filter.Scopes, system.Scope))
            {
                return false;
            }

            // Host kind and material family are tested separately. A record passes if one host has
            // a listed kind and a different host has a listed family; they need not be the same
            // host.
            if (filter.HostKinds.Count > 0 && !AnyHost(system, filter.HostKinds))
            {
                return false;
            }

            if (filter.MaterialFamilies.Count > 0 && !AnyMaterialFamily(system, filter.MaterialFamilies))
            {
                return false;
            }

            // Service type and service material are tested independently across the service specs,
            // in the same way as host kind and family.
            if (filter.ServiceTypes.Count > 0 && !AnyServiceType(system, filter.ServiceTypes))
            {
                return false;
            }

            if (filter.ServiceMaterials.Count > 0
                && !AnyServiceMaterial(system, filter.ServiceMaterials))
            {
                return false;
            }

            // A minimum of 0 still excludes a record whose ratings are all unusable, because
            // MeetsRating needs at least one usable rating.
            if (filter.MinimumFireRatingMinutes is { } minutes
                && !MeetsRating(system, minutes))
            {
                return false;
            }

            // The unbounded policy is consulted only when a size is set.
            if (filter.ServiceSizeMillimetres is { } size
                && !CoversSize(system, size, filter.UnboundedPolicy))
            {
                return false;
            }

            if (filter.MatchableOnly && !system.IsAvailableForAutomaticMatching)
            {
                return false;
            }

            // The text search runs last, so a haystack is built only for records that passed every
            // other test.
            return MatchesSearch(system, filter.SearchText);
        }

        /// <summary>
        /// Every word must be present somewhere in the record's own text. No stemming,
        /// no ranking, no "did you mean". Two terms are the AND of two terms.
        /// </summary>
        public static bool MatchesSearch(TestedSystem system, string searchText)
        {
            // A null, empty or whitespace-only search matches every record.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return true;
            }

            var haystack = BuildHaystack(system);
            // The search splits only on spaces and tabs; a newline stays inside a term. For "fire
            // collar" the terms are "fire" and "collar", and both must appear, in any order.
            // Matching is by substring, so "col" matches "collar".
            var terms = searchText.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var term in terms)
            {
                if (haystack.IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fields are joined with spaces, and a term never contains a space, so a term cannot match
        /// across two fields. Null strings add nothing. Non-string values such as the host kind and
        /// service type add their ToString text.
        /// </summary>
        private static string BuildHaystack(TestedSystem system)
        {
            // 256 is only an initial capacity; the builder grows as needed.
            var text = new StringBuilder(256);
            text.Append(system.Id).Append(' ');
            text.Append(system.Title).Append(' ');
            text.Append(system.SystemReference).Append(' ');
            text.Append(system.ManufacturerId).Append(' ');
            text.Append(system.Classification).Append(' ');
            text.Append(system.Notes).Append(' ');
            foreach (var product in system.ProductIds)
            {
                text.Append(product).Append(' ');
            }
            foreach (var host in system.HostSpecs)
            {
                text.Append(host.HostKind).Append(' ');
                text.Append(host.MaterialFamily).Append(' ');
                text.Append(host.RequiredFireRatingText).Append(' ');
            }
            foreach (var service in system.ServiceSpecs)
            {
                text.Append(service.ServiceType).Append(' ');
                text.Append(service.Material).Append(' ');
                text.Append(service.MaterialDetail).Append(' ');
            }
            foreach (var evidence in system.Evidence)
            {
                text.Append(evidence.DocumentName).Append(' ');
                text.Append(evidence.DocumentReference).Append(' ');
                text.Append(evidence.DocumentType).Append(' ');
            }
            return text.ToString();
        }

        private static void Sort(List<TestedSystem> systems, LibrarySort sort, bool descending)
        {
            // An unlisted sort value falls to the reference sort. A null SystemReference is
            // replaced by the Id, but an empty or whitespace-only reference is not.
            Comparison<TestedSystem> comparison = sort switch
            {
                LibrarySort.Manufacturer => (left, right) => Compare(left.ManufacturerId, right.ManufacturerId),
                LibrarySort.Title => (left, right) => Compare(left.Title, right.Title),
                LibrarySort.EvidenceBasis => (left, right) => left.EvidenceBasis.CompareTo(right.EvidenceBasis),
                LibrarySort.LifecycleState => (left, right) => left.LifecycleState.CompareTo(right.LifecycleState),
                LibrarySort.Revision => (left, right) => left.Revision.CompareTo(right.Revision),
                _ => (left, right) => Compare(left.SystemReference ?? left.Id, right.SystemReference ?? right.Id)
            };

            // Equal keys fall back to Id, so records with the same key still get a fixed order.
            // Descending negates the whole result, tie-break included.
            systems.Sort((left, right) =>
            {
                var result = comparison(left, right);
                if (result == 0)
                {
                    result = Compare(left.Id, right.Id);
                }
                return descending ? -result : result;
            });
        }

        /// <summary>
        /// Null is treated as empty, so null and "" compare equal and sort before any non-empty
        /// value in ascending order.
        /// </summary>
        private static int Compare(string left, string right)
        {
            return string.Compare(left ?? string.Empty, right ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This is a linear scan using the value's own Equals.
        /// </summary>
        private static bool Contains<TValue>(IReadOnlyList<TValue> values, TValue value)
            where TValue : struct
        {
            foreach (var candidate in values)
            {
                if (candidate.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Text is compared ordinally, ignoring case, so "abc" matches "ABC".
        /// </summary>
        private static bool ContainsText(IReadOnlyList<string> values, string value)
        {
            foreach (var candidate in values)
            {
                if (string.Equals(candidate, value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first of the record's products found in the list ends the scan.
        /// </summary>
        private static bool AnyProduct(TestedSystem system, IReadOnlyList<string> productIds)
        {
            foreach (var product in system.ProductIds)
            {
                if (ContainsText(productIds, product))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A record with no host specs never matches a host kind filter.
        /// </summary>
        private static bool AnyHost(TestedSystem system, IReadOnlyList<HostKind> kinds)
        {
            foreach (var host in system.HostSpecs)
            {
                if (Contains(kinds, host.HostKind))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The families come from the same host specs as the kinds, but they are checked on their
        /// own.
        /// </summary>
        private static bool AnyMaterialFamily(TestedSystem system, IReadOnlyList<HostMaterialFamily> families)
        {
            foreach (var host in system.HostSpecs)
            {
                if (Contains(families, host.MaterialFamily))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool AnyServiceType(TestedSystem system, IReadOnlyList<ServiceType> types)
        {
            foreach (var service in system.ServiceSpecs)
            {
                if (Contains(types, service.ServiceType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A record with no service specs fails both service criteria.
        /// </summary>
        private static bool AnyServiceMaterial(TestedSystem system, IReadOnlyList<ServiceMaterial> materials)
        {
            foreach (var service in system.ServiceSpecs)
            {
                if (Contains(materials, service.Material))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when some host is rated at or above the figure sought.
        ///
        /// No ordering between named ratings is invented here: a rating the parser
        /// cannot use is simply not counted, and a system that states only such
        /// ratings does not appear. A minimum that cannot be reasoned about is not met.
        /// </summary>
        private static bool MeetsRating(TestedSystem system, int minutes)
        {
            // Each host's rating text is parsed afresh on every call; nothing is cached.
            foreach (var host in system.HostSpecs)
            {
                var rating = FireRatingParser.Parse(host.RequiredFireRatingText);
                // Minutes are compared only after IsUsable passes, so an unparsed rating is never
                // compared.
                if (rating.IsUsable && rating.Minutes >= minutes)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does some service's governing dimension cover the size sought, under the
        /// filter's policy for unbounded dimensions. Only a definite "no" excludes.
        /// </summary>
        private static bool CoversSize(
            TestedSystem system,
            double millimetres,
            UnboundedDirectionPolicy policy)
        {
            foreach (var service in system.ServiceSpecs)
            {
                var bound = GoverningDimension(service);
                // Any answer other than a definite False, including an undetermined one, counts as
                // covering. A record with no services is excluded.
                if (bound.Covers(millimetres, policy) != Trilean.False)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The dimension that governs which size a service can cover.
        /// </summary>
        private static BoundedSpec GoverningDimension(ServiceSpec service)
        {
            // Circular services use the outer diameter. Rectangular, open trough, bundle and cleat
            // use width, or height when width is unbounded. Other forms use the outer diameter, or
            // width when the diameter is unbounded. If the fallback is unbounded too, it is still
            // returned, and Covers applies the policy to it.
            return service.FormFactor switch
            {
                ServiceFormFactor.Circular => service.OuterDiameterMillimetres,
                ServiceFormFactor.Rectangular
                    or ServiceFormFactor.OpenTrough
                    or ServiceFormFactor.Bundle
                    or ServiceFormFactor.Cleat => service.WidthMillimetres.IsUnbounded
                        ? service.HeightMillimetres
                        : service.WidthMillimetres,
                _ => service.OuterDiameterMillimetres.IsUnbounded
                    ? service.WidthMillimetres
                    : service.OuterDiameterMillimetres
            };
        }
    }

    /// <summary>
    /// What the view is cut down by. Nothing is concealed from export merely by
    /// being filtered out of the view.
    /// </summary>
    public sealed class LibraryFilter
    {
        /// <summary>
        /// A null or whitespace-only SearchText applies no text search.
        /// </summary>
        public string SearchText { get; set; }
        /// <summary>
        /// Each list defaults to an empty array. Matches and IsActive read Count directly, so none
        /// of these lists may be set to null.
        /// </summary>
        public IReadOnlyList<string> ManufacturerIds { get; set; } = Array.Empty<string>();
        public IReadOnlyList<string> ProductIds { get; set; } = Array.Empty<string>();
        public IReadOnlyList<HostKind> HostKinds { get; set; } = Array.Empty<HostKind>();
        public IReadOnlyList<HostMaterialFamily> MaterialFamilies { get; set; } = Array.Empty<HostMaterialFamily>();
        public IReadOnlyList<ServiceType> ServiceTypes { get; set; } = Array.Empty<ServiceType>();
        public IReadOnlyList<ServiceMaterial> ServiceMaterials { get; set; } = Array.Empty<ServiceMaterial>();
        public IReadOnlyList<EvidenceBasis> EvidenceBases { get; set; } = Array.Empty<EvidenceBasis>();
        public IReadOnlyList<LifecycleState> LifecycleStates { get; set; } = Array.Empty<LifecycleState>();
        public IReadOnlyList<LibraryScope> Scopes { get; set; } = Array.Empty<LibraryScope>();

        /// <summary>
        /// Null means no rating criterion; any value, 0 included, is applied.
        /// </summary>
        public int? MinimumFireRatingMinutes { get; set; }
        public double? ServiceSizeMillimetres { get; set; }
        /// <summary>
        /// This is read only when ServiceSizeMillimetres has a value.
        /// </summary>
        public UnboundedDirectionPolicy UnboundedPolicy { get; set; }

        public bool IncludeDemoData { get; set; } = true;
        public bool IncludeArchived { get; set; }
        public bool MatchableOnly { get; set; }

        /// <summary>
        /// Whether anything at all has been asked of the view.
        /// </summary>
        public bool IsActive
        {
            // A filter counts as active when any criterion is set or a flag differs from its
            // default. A filter that only sets IncludeArchived is active even though it widens the
            // view.
            get
            {
                if (!string.IsNullOrWhiteSpace(SearchText)) return true;
                if (ManufacturerIds.Count > 0) return true;
                if (ProductIds.Count > 0) return true;
                if (HostKinds.Count > 0) return true;
                if (MaterialFamilies.Count > 0) return true;
                if (ServiceTypes.Count > 0) return true;
                if (ServiceMaterials.Count > 0) return true;
                if (EvidenceBases.Count > 0) return true;
                if (LifecycleStates.Count > 0) return true;
                if (Scopes.Count > 0) return true;
                if (MinimumFireRatingMinutes != null) return true;
                if (ServiceSizeMillimetres != null) return true;
                return !IncludeDemoData || IncludeArchived || MatchableOnly;
            }
        }
    }

    public sealed class LibraryView
    {
        public LibraryView(
            IReadOnlyList<TestedSystem> systems,
            int totalAvailable,
            LibraryFilter filter)
        {
            // The view stores the list it is given; Browse passes a list it built itself.
            Systems = systems ?? throw new ArgumentNullException(nameof(systems));
            TotalAvailable = totalAvailable;
            Filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        public IReadOnlyList<TestedSystem> Systems { get; }

        public int TotalAvailable { get; }

        public LibraryFilter Filter { get; }

        /// <summary>
        /// This counts records hidden by the default flags as well as by explicit criteria.
        /// </summary>
        public int HiddenCount => TotalAvailable - Systems.Count;

        /// <summary>
        /// A standing statement of what is in the view. Deliberately arithmetic, not
        /// commentary: it says how many are shown and how many were filtered out.
        /// </summary>
        public string Describe()
        {
            if (TotalAvailable == 0)
            {
                return "The library is empty. Add a tested detail, or import a data pack.";
            }

            // An inactive filter can still hide everything: if every record is archived, a default
            // filter shows none, and the text is "No system to show."
            if (Systems.Count == 0)
            {
                return Filter.IsActive
                    ? $"No system matches the current filter. All {TotalAvailable} are hidden by it."
                    : "No system to show.";
            }

            // HiddenCount is zero only when nothing was filtered out. Exactly one record gets the
            // singular form.
            if (HiddenCount == 0)
            {
                return Systems.Count == 1
                    ? "1 system."
                    : $"{Systems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} systems.";
            }

            // For 12 records with 9 shown, this gives "9 of 12 systems. 3 hidden by the filter."
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0} of {1} systems. {2} hidden by the filter.",
                Systems.Count,
                TotalAvailable,
                HiddenCount);
        }
    }
}
