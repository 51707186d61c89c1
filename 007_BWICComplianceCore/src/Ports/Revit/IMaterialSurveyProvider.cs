using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Reads every material name the hosts and services in scope carry, for Map Materials.
    /// </summary>
    public interface IMaterialSurveyProvider
    {
        /// <summary>Each material name seen, where it was seen and on what.</summary>
        Task<IReadOnlyList<MaterialObservation>> SurveyAsync(
            ScanScopeSettings scope,
            IntersectionSettings settings,
            CancellationToken cancellationToken = default);
    }
}
