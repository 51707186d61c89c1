using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Checks, and if asked creates or extends, the instance parameter the package is written into,
    /// on the categories of the mapped openings.
    /// </summary>
    public interface IPackageParameterBinder
    {
        /// <summary>Whether <paramref name="parameterName"/> exists and which of the openings' categories it covers.</summary>
        Task<PackageParameterState> InspectAsync(
            string parameterName,
            IReadOnlyList<ElementRef> openings,
            CancellationToken cancellationToken = default);

        /// <summary>Creates the parameter, or extends its binding to the openings' categories. Never removes a binding.</summary>
        Task<PackageParameterOutcome> BindAsync(
            string parameterName,
            IReadOnlyList<ElementRef> openings,
            CancellationToken cancellationToken = default);
    }
}
