using Xunit;

// The job tests share process-wide state (HOME/XDG, BWIC_LICENCE_SERVER and the stand-in's external-event queue),
// so no two test collections run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Tests that point the add-in at a licence server through the process-wide BWIC_LICENCE_SERVER variable (and
/// HOME/XDG, through <see cref="AddinHarness"/>) run one at a time and after the parallel tests.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class LicenceServerCollection
{
    public const string Name = "LicenceServer";
}
