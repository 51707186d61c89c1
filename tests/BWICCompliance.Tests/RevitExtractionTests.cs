using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Interop;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// What the add-in reads out of a model, on the Revit stand-in, with the classes the provider
/// AddinBootstrapper.Build makes: the opening found, its wall, which services pass through it, how
/// far each stands from its edges and from each other, and what surrounds it. The model
/// (Models/extraction.json) has a wall on a slab with one 600 x 300 opening holding a duct and a
/// pipe 123 mm apart, and a second pipe 33 mm clear of the opening's edge.
/// </summary>
public class RevitExtractionTests : IClassFixture<RevitExtractionTests.Scan>
{
    private readonly Scan _scan;

    public RevitExtractionTests(Scan scan) => _scan = scan;

    [Fact]
    public void The_candidate_provider_finds_the_opening_and_detection_takes_it_at_its_stated_size()
    {
        Assert.Contains(_scan.Candidates, c => c.Ref.Id == 301);
        BwicOpening opening = Assert.Single(_scan.Openings);
        Assert.Equal("BW-01", opening.OpeningMark);
        Assert.Equal(600, opening.Width!.Value.Millimetres, 3);
        Assert.Equal(300, opening.Height!.Value.Millimetres, 3);
    }

    [Fact]
    public void The_host_resolver_attributes_the_opening_to_its_wall()
    {
        HostConstruction host = Assert.IsType<HostConstruction>(_scan.Host);
        Assert.Equal(100, host.Ref.Id);
        Assert.Equal(HostKind.Wall, host.Kind);
    }

    [Fact]
    public void The_duct_and_the_first_pipe_pass_through_the_opening_and_the_second_pipe_misses_it()
    {
        // The second pipe is within the broad-phase margin, so it is the geometry that turns it away.
        Assert.Equal(new long[] { 401, 402, 501 }, _scan.Tested.Select(t => t.Service.Ref.Id).OrderBy(id => id));

        foreach (long id in new long[] { 501, 401 })
        {
            IntersectionResult through = _scan.ResultFor(id);
            Assert.Equal(IntersectionOutcome.ConfirmedThrough, through.Outcome);
            Assert.Equal(Trilean.True, through.PassesFullyThrough);
            Assert.Equal(Trilean.True, through.WithinOpening);
        }
        Assert.Equal(IntersectionOutcome.NoIntersection, _scan.ResultFor(402).Outcome);
        // The duct's 300 x 200 section over the wall's 200 mm depth.
        Assert.Equal(300d * 200d * 200d, _scan.ResultFor(501).IntersectionVolumeCubicMillimetres!.Value, 0);
    }

    [Fact]
    public void Each_service_is_placed_in_the_opening_face_and_measured_to_its_edges()
    {
        ClearanceProfile duct = _scan.ResultFor(501).Clearance!;
        Assert.Equal(new[] { 50d, 250d, 50d, 50d }, Sides(duct));
        ClearanceProfile pipe = _scan.ResultFor(401).Clearance!;
        Assert.Equal(new[] { 473d, 73d, 123d, 123d }, Sides(pipe));
        Assert.Equal(50d, _scan.ResultFor(501).ClearanceToOpeningEdge!.Value.Millimetres, 3);
        // The round pipe is a point with its radius.
        Assert.Equal(27d, _scan.ResultFor(401).ServiceExtent!.Value.Radius, 3);
    }

    [Fact]
    public void The_gap_between_the_two_services_is_measured_across_the_opening()
    {
        OpeningConfiguration configuration = _scan.Configuration;
        Assert.Equal(2, configuration.ServiceCount);
        Assert.Equal(123d, configuration.ServiceSeparation!.Value.Millimetres, 3);
        // The tightest clearance over both services, side by side.
        Assert.Equal(new[] { 50d, 73d, 50d, 50d }, Sides(configuration.Clearance!));
    }

    [Fact]
    public void The_proximity_measurer_gives_the_slab_below_and_the_free_head_of_the_wall()
    {
        ProximityMeasurement measured = _scan.Proximity;
        // The wall stands on the slab, so its foot is not a free edge; its head, 1450 mm above, is.
        Assert.Equal(1000d, measured.ToSlab!.Value.Millimetres, 3);
        Assert.Equal(1450d, measured.ToFreeEdge!.Value.Millimetres, 3);
        Assert.Null(measured.ToDoorOrWindow);
        Assert.True(measured.HasNoDoorOrWindow);
    }

    private static double[] Sides(ClearanceProfile profile) =>
        new[] { profile.Left, profile.Right, profile.Bottom, profile.Top }.Select(l => Math.Round(l.Millimetres, 3)).ToArray();

    /// <summary>
    /// One scan of the model, stage by stage as the model scan runs them, inside a command's inline
    /// scope on the thread that started the add-in.
    /// </summary>
    public sealed class Scan : IDisposable
    {
        private readonly ServiceProvider _provider;
        private readonly UIApplication _ui;

        public Scan()
        {
            var controlled = new UIControlledApplication("2025");
            _provider = AddinBootstrapper.Build(controlled, new QuietLogger());
            _ui = new UIApplication(controlled.Application);
            _ui.OpenAndActivateDocument(Path.Combine(AppContext.BaseDirectory, "Models", "extraction.json"));

            IntersectionSettings settings = IntersectionSettings.CreateDefault();
            ScanScopeSettings scope = new() { Coverage = ScanCoverage.WholeModel };
            IProgressReporter progress = NullProgressReporter.Instance;
            using (_provider.GetRequiredService<RevitExternalEventBridge>().EnterInlineScope(_ui))
            {
                // Inline work completes before it returns, so nothing here waits on Revit.
                _provider.GetRequiredService<IModelSourceProvider>().ResolveAsync(settings, scope, progress, default).GetAwaiter().GetResult();
                Candidates = _provider.GetRequiredService<ICandidateElementProvider>()
                    .CollectAsync(BwicDetectionSettings.CreateDefault(), scope, progress).GetAwaiter().GetResult();
                Openings = _provider.GetRequiredService<BwicDetectionService>()
                    .DetectAsync("extraction-" + Guid.NewGuid().ToString("N"), progress, scope).GetAwaiter().GetResult().Openings;
                IReadOnlyList<MepCandidate> services = _provider.GetRequiredService<IMepCandidateProvider>()
                    .CollectAsync(settings, progress).GetAwaiter().GetResult();
                Host = _provider.GetRequiredService<IHostResolver>()
                    .ResolveAsync(Openings, settings, ParameterMappingSettings.CreateDefault(), progress).GetAwaiter().GetResult()[0].Primary;

                OpeningShortlist shortlist = new PenetrationPairing(settings).Pair(Openings, services).Shortlists[0];
                var requests = shortlist.Candidates.Select(c => new IntersectionRequest(shortlist.Opening, c, Host)).ToList();
                IReadOnlyList<IntersectionResult> results = _provider.GetRequiredService<IIntersectionTester>()
                    .TestAsync(requests, settings, progress).GetAwaiter().GetResult();
                Tested = shortlist.Candidates.Zip(results, (service, result) => (service, result)).ToList();

                Configuration = new PenetrationAssembler(settings)
                    .Assemble(shortlist.Opening, Host!, shortlist.Candidates, results, shortlist.WasSearchable);
                Proximity = _provider.GetRequiredService<IProximityMeasurer>()
                    .MeasureAsync(new[] { Configuration }, settings, progress).GetAwaiter().GetResult()[0];
            }
        }

        public IReadOnlyList<CandidateElement> Candidates { get; }
        public IReadOnlyList<BwicOpening> Openings { get; }
        public HostConstruction? Host { get; }
        public IReadOnlyList<(MepCandidate Service, IntersectionResult Result)> Tested { get; }
        public OpeningConfiguration Configuration { get; }
        public ProximityMeasurement Proximity { get; }

        public IntersectionResult ResultFor(long id) => Tested.Single(t => t.Service.Ref.Id == id).Result;

        public void Dispose()
        {
            _ui.CloseActiveDocument();
            _provider.Dispose();
        }
    }

    private sealed class QuietLogger : IAppLogger
    {
        public void Debug(string message) { }

        public void Info(string message) { }

        public void Warn(string message) { }

        public void Error(string message, Exception? exception = null) { }

        public IAppLogger ForScope(string scope) => this;
    }
}
