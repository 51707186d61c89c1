using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Writes compliance results onto openings as parameter values, in one transaction or none.
    /// </summary>
    public interface IParameterWriter
    {
        /// <summary>
        /// Writes every value of <paramref name="writes"/>. A value that cannot be set comes back in
        /// the report with its reason; it does not stop the others.
        /// </summary>
        Task<ParameterWriteReport> WriteAsync(
            IReadOnlyList<OpeningParameterWrites> writes,
            ParameterWriteSettings settings,
            IProgressReporter? progress = null,
            CancellationToken cancellationToken = default);
    }
}
