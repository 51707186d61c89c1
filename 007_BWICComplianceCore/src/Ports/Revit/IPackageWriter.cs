using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Reads and writes the package parameter on openings. Reading and writing are two calls, so
    /// what a write would change can be shown before it happens.
    /// </summary>
    public interface IPackageWriter
    {
        /// <summary>
        /// The openings still in the model, each with what <paramref name="parameterName"/> holds now.
        /// Linked, blank and deleted references are left out.
        /// </summary>
        Task<IReadOnlyList<PackageInstance>> ReadAsync(
            IReadOnlyList<ElementRef> openings,
            string parameterName,
            CancellationToken cancellationToken = default);

        /// <summary>Writes the plan in one transaction, so the whole write is one undo step.</summary>
        Task<PackageWriteReport> WriteAsync(PackageWritePlan plan, CancellationToken cancellationToken = default);
    }
}
