using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// The subject of one BWIC's assessment, flattened into the shape a criterion reads.
    /// </summary>
    public sealed class ModelSubject
    {
        /// <summary>
        /// Only the context is required; a null penetration is allowed and stands for an opening
        /// with nothing through it.
        /// </summary>
        public ModelSubject(PenetrationAssessmentContext context, Penetration penetration)
        {
            Context = context ?? throw new System.ArgumentNullException(nameof(context));
            Penetration = penetration;
        }

        /// <summary>The whole assessed context.</summary>
        public PenetrationAssessmentContext Context { get; }

        /// <summary>
        /// The service through the opening, or null when the opening has no penetration at all.
        /// </summary>
        public Penetration Penetration { get; }

        /// <summary>
        /// These pass through to the live context rather than copying, so they always reflect what
        /// Context holds now.
        /// </summary>
        public OpeningConfiguration Configuration => Context.Configuration;
        public BwicOpening          Opening       => Context.Configuration.Opening;
        public HostConstruction     Host          => Context.Configuration.Host;
        /// <summary>
        /// Null whenever Penetration is null, so a criterion reading Service must allow for an
        /// empty opening.
        /// </summary>
        public PenetratingService   Service       => Penetration?.Service;
        public AssessmentPolicy     Policy        => Context.Policy;
    }

    /// <summary>
    /// The subject of one system's presence and the standing of the application behind it.
    /// </summary>
    public sealed class SystemSubject
    {
        /// <summary>
        /// Only the system is required; host and service may be null when the application names no
        /// family member.
        /// </summary>
        public SystemSubject(TestedSystem system, HostSpec host, ServiceSpec service)
        {
            System  = system ?? throw new global::System.ArgumentNullException(nameof(system));
            Host    = host;
            Service = service;
        }

        public TestedSystem System { get; }

        /// <summary>The member of the system's host family for this application.</summary>
        public HostSpec     Host    { get; }

        /// <summary>The member of the system's service family for this application.</summary>
        public ServiceSpec  Service { get; }
    }
}
