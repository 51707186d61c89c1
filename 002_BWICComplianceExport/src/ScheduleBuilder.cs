using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Export
{
    /// <summary>
    /// Builds the BWIC Compliance Schedule from a finished run: one row per penetrating service
    /// against the status of its opening, the elements tested, the responsibility attachment and
    /// the evidence the matches rest on.
    ///
    /// It reads the assessed openings as the run left them and decides nothing again.
    /// </summary>
    public static class ScheduleBuilder
    {
        /// <summary>
        /// The whole schedule. A condensed schedule leaves out the PENETRATIONS TESTED section;
        /// its rows, responsibility and evidence are the same.
        /// </summary>
        public static ComplianceSchedule Build(
            IReadOnlyList<AssessedOpening> assessed,
            LibraryNames names,
            RunContext context,
            DateTimeOffset utcNow,
            PackageMappingSettings packages,
            bool condensed)
        {
            // A null input gives a schedule with no rows, never a null schedule.
            return Compose(assessed ?? Array.Empty<AssessedOpening>(), names, context, utcNow, packages, condensed, truncation: null);
        }

        /// <summary>
        /// The schedule of the first <paramref name="granted"/> openings, in run order, carrying a
        /// truncation that says how many were left out and why. When nothing is left out the
        /// schedule is whole and carries none.
        /// </summary>
        public static ComplianceSchedule BuildLimited(
            IReadOnlyList<AssessedOpening> assessed,
            int granted,
            string cause,
            LibraryNames names,
            RunContext context,
            DateTimeOffset utcNow,
            PackageMappingSettings packages,
            bool condensed)
        {
            var all = assessed ?? Array.Empty<AssessedOpening>();
            var kept = new List<AssessedOpening>(Math.Max(0, Math.Min(granted, all.Count)));

            // Openings are counted by unique id, as ComplianceSchedule.ResultCount counts them, so
            // the allowance is spent in the unit the licence judged. A blank id counts alone, so
            // no opening rides past the allowance uncounted.
            var total = new HashSet<string>(StringComparer.Ordinal);
            var written = new HashSet<string>(StringComparer.Ordinal);
            for (var index = 0; index < all.Count; index++)
            {
                var opening = all[index];
                var key = KeyOf(opening, index);
                total.Add(key);

                // A further row of an opening already written stays with it; a new opening is
                // taken only while the allowance lasts.
                if (written.Contains(key) || written.Count < granted)
                {
                    written.Add(key);
                    kept.Add(opening);
                }
            }

            var truncation = written.Count < total.Count
                ? new ScheduleTruncation(written.Count, total.Count, cause)
                : null;

            return Compose(kept, names, context, utcNow, packages, condensed, truncation);
        }

        private static string KeyOf(AssessedOpening opening, int index)
        {
            var id = opening.Configuration.Opening.Ref.UniqueId;
            return string.IsNullOrWhiteSpace(id) ? "\u0000" + index.ToString(CultureInfo.InvariantCulture) : id;
        }

        private static ComplianceSchedule Compose(
            IReadOnlyList<AssessedOpening> openings,
            LibraryNames names,
            RunContext context,
            DateTimeOffset utcNow,
            PackageMappingSettings packages,
            bool condensed,
            ScheduleTruncation truncation)
        {
            var resolved = names ?? LibraryNames.Empty;
            var rows = new List<ScheduleRow>(openings.Count);
            var penetrations = new List<PenetrationRow>();
            var cited = new List<Citation>();
            var containsDemoData = false;

            foreach (var opening in openings)
            {
                var bwic = opening.Configuration.Opening;
                var covering = opening.Covering;

                // A demo record is never matched, so it reaches the schedule as the nearest
                // system; either way the schedule must say a placeholder reached it.
                if ((covering != null && covering.IsDemoData) || (opening.Nearest != null && opening.Nearest.IsDemoData))
                    containsDemoData = true;

                var facts = new OpeningFacts(
                    opening,
                    resolved,
                    packages == null ? string.Empty : packages.PackageFor(bwic.Ref.UniqueId),
                    OpeningQuality(opening.Configuration));

                var services = Services(opening.Configuration.OccupyingPenetrations);

                // An opening with no service still gets a row: the status is the answer, and an
                // empty service column states that rather than leaving the opening out.
                if (services.Count == 0)
                    rows.Add(facts.Row(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty));

                foreach (var service in services)
                {
                    var first = service[0].Service;
                    rows.Add(facts.Row(
                        Category(first),
                        Describe(first),
                        Ids(service),
                        first.Ref.Source.DisplayName,
                        ServiceQuality(service)));
                }

                if (!condensed)
                {
                    foreach (var penetration in opening.Configuration.Penetrations)
                        penetrations.Add(Tested(bwic, penetration));
                }

                if (covering != null) Cite(cited, covering, bwic.OpeningMark);
            }

            var evidence = new List<EvidenceRow>();
            foreach (var citation in cited)
            {
                foreach (var document in citation.System.Evidence)
                {
                    if (document.IsDemoData) containsDemoData = true;
                    evidence.Add(Evidence(citation, document, resolved));
                }
            }

            return new ComplianceSchedule(
                rows,
                evidence,
                penetrations,
                context,
                utcNow,
                containsDemoData,
                truncation,
                ResponsibilityScheduleBuilder.Build(openings, packages));
        }

        // ---- services -------------------------------------------------

        /// <summary>
        /// The occupying penetrations grouped into services the way ServiceGrouping counts them:
        /// penetrations sharing a run id are one service, and one with no run id stands alone.
        /// Services keep the order their first penetration was tested in.
        /// </summary>
        private static List<List<Penetration>> Services(IReadOnlyList<Penetration> occupying)
        {
            var services = new List<List<Penetration>>();
            var byRun = new Dictionary<string, List<Penetration>>(StringComparer.Ordinal);

            foreach (var penetration in occupying)
            {
                var run = penetration.Service.RunId;
                if (run != null && byRun.TryGetValue(run, out var existing))
                {
                    existing.Add(penetration);
                    continue;
                }

                var service = new List<Penetration> { penetration };
                services.Add(service);
                if (run != null) byRun[run] = service;
            }

            return services;
        }

        /// <summary>The category as the model names it, else the service type in words.</summary>
        private static string Category(PenetratingService service)
            => string.IsNullOrWhiteSpace(service.CategoryName)
                ? LibraryRowProjector.Words(service.Type)
                : service.CategoryName;

        /// <summary>"Pipe, Copper, Ø 28 mm": type, material and size, each as far as it is known.</summary>
        private static string Describe(PenetratingService service)
        {
            var classification = service.Classification;
            var text = new StringBuilder(LibraryRowProjector.Words(service.Type));

            text.Append(", ").Append(classification.IsMaterialEstablished
                ? classification.Detail ?? LibraryRowProjector.Words(service.Material)
                : "material not established");

            var size = service.DescribeSize();
            if (size.Length > 0) text.Append(", ").Append(size);
            return text.ToString();
        }

        /// <summary>The service's element ids, sorted and without repeats, comma-joined: 42, 7, 42 gives "7,42".</summary>
        private static string Ids(List<Penetration> service)
        {
            var ids = new List<long>(service.Count);
            foreach (var penetration in service)
                if (!ids.Contains(penetration.Service.Ref.Id)) ids.Add(penetration.Service.Ref.Id);
            ids.Sort();

            var parts = new string[ids.Count];
            for (var i = 0; i < ids.Count; i++) parts[i] = ids[i].ToString(CultureInfo.InvariantCulture);
            return string.Join(",", parts);
        }

        // ---- data quality ----------------------------------------------

        /// <summary>What about the opening and its host a person has to check before the row is relied on.</summary>
        private static List<string> OpeningQuality(OpeningConfiguration configuration)
        {
            var notes = new List<string>();
            var host = configuration.Host;

            if (host == null)
            {
                notes.Add("No host was identified, so no construction or fire rating could be read.");
            }
            else
            {
                if (!host.IsConfident) notes.Add("The host was guessed from the nearest face.");
                // A host that states it is not rated has said so; only an unreadable rating is in question.
                if (!host.HasUsableFireRating && !host.StatesNoFireRating) notes.Add("The host's fire rating could not be read.");
            }

            if (!string.IsNullOrWhiteSpace(configuration.UnsearchedNote)) notes.Add(configuration.UnsearchedNote.Trim());
            return notes;
        }

        /// <summary>What about one service a person has to check: unproven passage and unknown material.</summary>
        private static string ServiceQuality(List<Penetration> service)
        {
            var unproven = false;
            var failed = false;
            var materialUnknown = false;

            foreach (var penetration in service)
            {
                if (penetration.Outcome == IntersectionOutcome.BoundingBoxOnly) unproven = true;
                if (penetration.Outcome == IntersectionOutcome.GeometryFailed) failed = true;
                if (!penetration.Service.Classification.IsMaterialEstablished) materialUnknown = true;
            }

            var notes = new List<string>();
            if (failed) notes.Add("The geometry test failed, so passage through the opening is unproven.");
            else if (unproven) notes.Add("Only the bounding boxes meet, so passage through the opening is unproven.");
            if (materialUnknown) notes.Add("The service's material was not established.");
            return string.Join(" ", notes);
        }

        // ---- penetrations tested --------------------------------------

        private static PenetrationRow Tested(BwicOpening bwic, Penetration penetration)
        {
            var service = penetration.Service;
            return new PenetrationRow(
                bwic.OpeningMark,
                service.Ref.Id.ToString(CultureInfo.InvariantCulture),
                service.Ref.Source.DisplayName,
                Category(service),
                Describe(service),
                service.SystemName,
                Geometry(penetration.Outcome),
                Answer(penetration.PassesFullyThrough),
                Answer(penetration.WithinOpening),
                penetration.ClearanceToOpeningEdge.HasValue ? Millimetres(penetration.ClearanceToOpeningEdge.Value) : string.Empty,
                // Only an element the geometry ruled out stays out of the opening's service count.
                penetration.OccupiesOpening ? "Yes" : "No",
                penetration.Diagnostic);
        }

        private static string Geometry(IntersectionOutcome outcome)
        {
            switch (outcome)
            {
                case IntersectionOutcome.NoIntersection: return "Not in the opening";
                case IntersectionOutcome.ConfirmedThrough: return "Passes through";
                case IntersectionOutcome.ConfirmedPartial: return "Partly through";
                case IntersectionOutcome.BoundingBoxOnly: return "Bounding boxes only (unproven)";
                case IntersectionOutcome.GeometryFailed: return "Geometry test failed (unproven)";
                default: return outcome.ToString();
            }
        }

        /// <summary>"Not established" is never written as "No".</summary>
        private static string Answer(Trilean value)
            => value == Trilean.True ? "Yes" : value == Trilean.False ? "No" : "Not established";

        // ---- evidence -------------------------------------------------

        /// <summary>Records that the opening rests on the system, once per system in first-cited order.</summary>
        private static void Cite(List<Citation> cited, TestedSystem system, string mark)
        {
            foreach (var citation in cited)
            {
                if (!string.Equals(citation.System.Id, system.Id, StringComparison.Ordinal)) continue;
                if (!citation.Marks.Contains(mark)) citation.Marks.Add(mark);
                return;
            }

            cited.Add(new Citation(system, mark));
        }

        private static EvidenceRow Evidence(Citation citation, EvidenceDocument document, LibraryNames names)
        {
            var system = citation.System;
            return new EvidenceRow(
                Reference(system),
                system.Title,
                names.Manufacturer(system.ManufacturerId),
                LibraryRowProjector.Words(system.EvidenceBasis),
                LibraryRowProjector.Words(document.DocumentType),
                document.DocumentName,
                document.DocumentReference,
                document.Revision,
                document.IssuingBody,
                document.IssueDate.HasValue ? document.IssueDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty,
                document.PageNumber.HasValue ? document.PageNumber.Value.ToString(CultureInfo.InvariantCulture) : string.Empty,
                document.DrawingReference,
                document.SourceUrl,
                string.Join(", ", citation.Marks));
        }

        // ---- wording --------------------------------------------------

        /// <summary>The system reference, or the id when the record states none.</summary>
        private static string Reference(TestedSystem system)
            => string.IsNullOrWhiteSpace(system.SystemReference) ? system.Id : system.SystemReference;

        /// <summary>"reference — title", as the run's alternatives name a system.</summary>
        private static string Name(TestedSystem system)
            => system == null ? string.Empty : Reference(system) + " — " + system.Title;

        /// <summary>"Wall, Blockwork 200, 200 mm", or "not resolved" when no host was found.</summary>
        private static string Describe(HostConstruction host)
        {
            if (host == null) return "not resolved";

            var text = new StringBuilder(LibraryRowProjector.Words(host.Kind));
            if (!string.IsNullOrWhiteSpace(host.TypeName)) text.Append(", ").Append(host.TypeName.Trim());
            if (host.Thickness.HasValue) text.Append(", ").Append(Millimetres(host.Thickness.Value));
            return text.ToString();
        }

        /// <summary>"Circular, Ø 100 mm"; a diameter wins over width and height.</summary>
        private static string Describe(BwicOpening opening)
        {
            var size = opening.Diameter.HasValue
                ? "Ø " + Millimetres(opening.Diameter.Value)
                : opening.Width.HasValue && opening.Height.HasValue
                    ? Number(opening.Width.Value) + " × " + Millimetres(opening.Height.Value)
                    : "size not stated";

            return opening.Shape == OpeningShape.Unknown ? size : LibraryRowProjector.Words(opening.Shape) + ", " + size;
        }

        private static string Actions(RouteToComplianceAdvice advice)
        {
            var parts = new List<string>(advice.Actions.Count);
            foreach (var action in advice.Actions)
                parts.Add(action.Title + " (" + LibraryRowProjector.Words(action.Owner) + ")");
            return string.Join("; ", parts);
        }

        private static string Products(TestedSystem system, LibraryNames names)
        {
            var parts = new List<string>(system.ProductIds.Count);
            foreach (var id in system.ProductIds) parts.Add(names.Product(id));
            return string.Join(", ", parts);
        }

        private static string Millimetres(Length length) => Number(length) + " mm";

        private static string Number(Length length) => length.Millimetres.ToString("0.#", CultureInfo.InvariantCulture);

        /// <summary>What every row of one opening shares, so each service row only adds its own cells.</summary>
        private sealed class OpeningFacts
        {
            private readonly AssessedOpening _opening;
            private readonly LibraryNames _names;
            private readonly string _package;
            private readonly List<string> _quality;

            public OpeningFacts(AssessedOpening opening, LibraryNames names, string package, List<string> quality)
            {
                _opening = opening;
                _names = names;
                _package = package;
                _quality = quality;
            }

            public ScheduleRow Row(string category, string service, string elementIds, string sourceModel, string serviceQuality)
            {
                var bwic = _opening.Configuration.Opening;
                var host = _opening.Configuration.Host;
                var result = _opening.Result;
                var covering = _opening.Covering;

                var quality = new List<string>(_quality);
                if (serviceQuality.Length > 0) quality.Add(serviceQuality);

                return new ScheduleRow(
                    bwic.OpeningMark,
                    bwic.Ref.UniqueId,
                    bwic.LevelName,
                    Describe(host),
                    host == null ? string.Empty : host.FireRating?.ToString() ?? LibraryRowProjector.NotStated,
                    Describe(bwic),
                    category,
                    service,
                    elementIds,
                    sourceModel,
                    result.StatusText,
                    result.Reason,
                    result.ReasonCode,
                    Name(covering),
                    covering == null ? string.Empty : _names.Manufacturer(covering.ManufacturerId),
                    covering == null ? string.Empty : Products(covering, _names),
                    string.Join("; ", _opening.Alternatives),
                    // The nearest system is named only where none covers, so a rejection is never
                    // read as a match.
                    covering == null ? Name(_opening.Nearest) : string.Empty,
                    Actions(_opening.Advice),
                    _package,
                    string.Join(" ", quality));
            }
        }

        private sealed class Citation
        {
            public Citation(TestedSystem system, string mark)
            {
                System = system;
                Marks = new List<string> { mark };
            }

            public TestedSystem System { get; }

            public List<string> Marks { get; }
        }
    }
}
