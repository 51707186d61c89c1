using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Works out which models a scan reads - the open one and each link - and says of every one
    /// whether it could be searched.
    /// </summary>
    public interface IModelSourceProvider
    {
        /// <summary>The open model first, then each link placement, each with its availability.</summary>
        Task<IReadOnlyList<ModelSourceStatus>> ResolveAsync(
            IntersectionSettings settings,
            ScanScopeSettings scope,
            IProgressReporter progress,
            CancellationToken cancellationToken = default);
    }
}
