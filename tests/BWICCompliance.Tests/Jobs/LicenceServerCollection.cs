using Xunit;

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
