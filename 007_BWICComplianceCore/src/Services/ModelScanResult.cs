/*
 * Holds everything one model scan produced: the detection, the per-opening configurations, an
 * optional pairing result, the three settings objects, the status of each model source, the number
 * of services collected and the elapsed time. Instances are built only through Create or
 * WithoutOpenings, and both go through one private constructor. Every derived figure is recomputed
 * on each read by walking Configurations or Sources, and nothing is cached. Some tallies count
 * openings through CountConfigurations. Others count penetrations, walking either all of them or
 * only the occupying ones.
 */
using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Everything one model scan learned, in a form the documents can be written from without
    /// revisiting the model.
    /// </summary>
    public sealed class ModelScanResult
    {
        /// <summary>
        /// Everything except pairing is rejected when null. Pairing stays nullable because
        /// WithoutOpenings passes null for it. servicesCollected and elapsed are stored without any
        /// range check.
        /// </summary>
        private ModelScanResult(
            BwicDetectionResult detection,
            IReadOnlyList<OpeningConfiguration> configurations,
            PairingResult? pairing,
            IntersectionSettings settings,
            ParameterMappingSettings mappings,
            ServiceClassificationSettings classification,
            IReadOnlyList<ModelSourceStatus> sources,
            int servicesCollected,
            TimeSpan elapsed)
        {
            Detection = detection ?? throw new ArgumentNullException(nameof(detection));
            Configurations = configurations ?? throw new ArgumentNullException(nameof(configurations));
            Pairing = pairing;
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Mappings = mappings ?? throw new ArgumentNullException(nameof(mappings));
            Classification = classification ?? throw new ArgumentNullException(nameof(classification));
            Sources = sources ?? throw new ArgumentNullException(nameof(sources));
            ServicesCollected = servicesCollected;
            Elapsed = elapsed;
        }

        public BwicDetectionResult Detection { get; }
        public IReadOnlyList<OpeningConfiguration> Configurations { get; }
        /// <summary>
        /// This is null after WithoutOpenings, so any reader must check it before use.
        /// </summary>
        public PairingResult? Pairing { get; }
        public IntersectionSettings Settings { get; }
        public ParameterMappingSettings Mappings { get; }
        public ServiceClassificationSettings Classification { get; }
        public IReadOnlyList<ModelSourceStatus> Sources { get; }
        /// <summary>
        /// This is the figure the caller passed in, independent of PenetrationCount.
        /// WithoutOpenings sets it to 0.
        /// </summary>
        public int ServicesCollected { get; }

        /// <summary>
        /// The one gap the report cannot hide in a confident zero: an unavailable source counts
        /// as nothing found.
        /// </summary>
        public IReadOnlyList<ModelSourceStatus> UnreadableSources
        {
            get
            {
                // A new list is built on each read. A source appears in it only when its
                // IsSilentGap is true. If Sources is empty, the list is empty.
                var result = new List<ModelSourceStatus>();
                foreach (ModelSourceStatus status in Sources)
                {
                    if (status.IsSilentGap)
                    {
                        result.Add(status);
                    }
                }

                return result;
            }
        }

        public int SearchedSourceCount
        {
            get
            {
                // Counts sources whose WasSearched flag is set. This count is independent of the
                // IsSilentGap test used by UnreadableSources.
                int n = 0;
                foreach (ModelSourceStatus status in Sources)
                {
                    if (status.WasSearched)
                    {
                        n++;
                    }
                }

                return n;
            }
        }

        /// <summary>
        /// How much of the result rests on one link - exclusion's blast radius made visible before
        /// the link is taken out.
        /// </summary>
        public int CountServicesFrom(ModelSource source)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Counts penetration occurrences, not distinct services. For example, one service from
            // the source crossing three openings adds 3. Only occupying penetrations are counted,
            // and they are matched with source.Equals on the service's Ref.Source.
            int n = 0;
            foreach (OpeningConfiguration configuration in Configurations)
            {
                foreach (Penetration penetration in configuration.OccupyingPenetrations)
                {
                    if (source.Equals(penetration.Service.Ref.Source))
                    {
                        n++;
                    }
                }
            }

            return n;
        }

        public int CountHostsFrom(ModelSource source)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Openings whose host is unresolved are skipped, so they count toward no source.
            return CountConfigurations(c => c.Host is not null && source.Equals(c.Host.Ref.Source));
        }

        public TimeSpan Elapsed { get; }

        /// <summary>
        /// This is 0 for a result built by WithoutOpenings, because its Configurations is an empty
        /// array.
        /// </summary>
        public int OpeningCount => Configurations.Count;

        /// <summary>
        /// Services documented in openings - the thing these reports exist to count.
        /// </summary>
        public int PenetrationCount
        {
            get
            {
                int n = 0;
                foreach (OpeningConfiguration configuration in Configurations)
                {
                    // Sums each configuration's own ServiceCount rather than walking penetrations.
                    // The total can therefore differ from tallies that walk OccupyingPenetrations.
                    n += configuration.ServiceCount;
                }

                return n;
            }
        }

        public int BlankOpeningCount => CountConfigurations(c => c.IsBlank);

        /// <summary>
        /// Openings holding a service whose insulation cannot be what closes the hole.
        ///
        /// A continuously insulated service is the ordinary arrangement and says nothing. A
        /// discontinuous one stops at the opening and the seal is formed against the bare service, which
        /// is a different arrangement with a different tested system behind it. Counted so the report can
        /// say it once instead of leaving somebody to notice one row in several hundred.
        /// </summary>
        public int InterruptedInsulationCount => CountConfigurations(HasInterruptedInsulation);

        private static bool HasInterruptedInsulation(OpeningConfiguration configuration)
        {
            foreach (Penetration penetration in configuration.Penetrations)
            {
                // Returns at the first occupying penetration marked InterruptedAtOpening, so an
                // opening with two such services still counts once. A service with no Insulation
                // yields null and never matches. Penetrations that do not occupy the opening are
                // ignored.
                if (penetration.OccupiesOpening && penetration.Service.Insulation?.Continuity == InsulationContinuity.InterruptedAtOpening)
                {
                    return true;
                }
            }

            return false;
        }

        public int MultiServiceOpeningCount => CountConfigurations(c => c.IsMultiService);
        public int UnresolvedHostCount => CountConfigurations(c => c.Host is null);
        /// <summary>
        /// Unresolved hosts are excluded, so this figure and UnresolvedHostCount never overlap.
        /// </summary>
        public int GuessedHostCount => CountConfigurations(c => c.Host is not null && !c.Host.IsConfident);
        /// <summary>
        /// These two counts are disjoint. A host that states it has no fire rating is counted only
        /// in HostsStatedNotFireRated, even when HasUsableFireRating is false. Unresolved hosts
        /// appear in neither count.
        /// </summary>
        public int HostsWithoutUsableFireRating => CountConfigurations(c => c.Host is not null && !c.Host.HasUsableFireRating && !c.Host.StatesNoFireRating);
        public int HostsStatedNotFireRated => CountConfigurations(c => c.Host is not null && c.Host.StatesNoFireRating);
        public int ServicesWithoutMaterial
        {
            get
            {
                int n = 0;
                foreach (OpeningConfiguration configuration in Configurations)
                {
                    // Counts per occupying penetration, not per opening, so one opening with two
                    // such services adds 2.
                    foreach (Penetration penetration in configuration.OccupyingPenetrations)
                    {
                        if (!penetration.Service.Classification.IsMaterialEstablished)
                        {
                            n++;
                        }
                    }
                }

                return n;
            }
        }

        public int NeedsReviewCount => CountConfigurations(c => c.NeedsReview);
        /// <summary>
        /// Both outcome counts walk all penetrations, including non-occupying ones, unlike the
        /// occupying-only tallies above.
        /// </summary>
        public int GeometryFailureCount => CountByOutcome(IntersectionOutcome.GeometryFailed);
        public int UnprovenIntersectionCount => CountByOutcome(IntersectionOutcome.BoundingBoxOnly);

        public static ModelScanResult Create(
            BwicDetectionResult detection,
            IReadOnlyList<OpeningConfiguration> configurations,
            PairingResult? pairing,
            IntersectionSettings settings,
            ParameterMappingSettings mappings,
            ServiceClassificationSettings classification,
            IReadOnlyList<ModelSourceStatus> sources,
            int servicesCollected,
            TimeSpan elapsed)
        {
            return new ModelScanResult(detection, configurations, pairing, settings, mappings, classification, sources, servicesCollected, elapsed);
        }

        /// <summary>
        /// The early return when there is nothing to test against. Carries the links - a scan that
        /// found no openings is still a fact the report should show.
        /// </summary>
        public static ModelScanResult WithoutOpenings(
            BwicDetectionResult detection,
            IntersectionSettings settings,
            ParameterMappingSettings mappings,
            ServiceClassificationSettings classification,
            IReadOnlyList<ModelSourceStatus> sources,
            TimeSpan elapsed)
        {
            // The empty array keeps Configurations non-null, so every opening and penetration
            // count reads 0 without a null check. The sources and settings are still carried on
            // the result.
            return new ModelScanResult(
                detection,
                Array.Empty<OpeningConfiguration>(),
                null,
                settings,
                mappings,
                classification,
                sources,
                0,
                elapsed);
        }

        /// <summary>
        /// Counts per penetration. For example, an opening holding two penetrations that both
        /// failed geometry adds 2.
        /// </summary>
        public int CountByOutcome(IntersectionOutcome outcome)
        {
            int n = 0;
            foreach (OpeningConfiguration configuration in Configurations)
            {
                foreach (Penetration penetration in configuration.Penetrations)
                {
                    if (penetration.Outcome == outcome)
                    {
                        n++;
                    }
                }
            }

            return n;
        }

        public int CountByHostMethod(HostResolutionMethod method) =>
            CountConfigurations(c => c.Host is not null && c.Host.ResolvedBy == method);

        /// <summary>
        /// This is the shared loop behind every per-opening count. It calls the predicate once per
        /// configuration, so each count costs a full pass over Configurations.
        /// </summary>
        private int CountConfigurations(Func<OpeningConfiguration, bool> predicate)
        {
            int n = 0;
            foreach (OpeningConfiguration configuration in Configurations)
            {
                if (predicate(configuration))
                {
                    n++;
                }
            }

            return n;
        }
    }
}
