using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Reads the elements in the categories a scan deliberately does not search, so an opening that
    /// reports blank can say what is in it after all.
    /// </summary>
    public interface IUnsearchedElementProvider
    {
        /// <summary>Every element in a category outside the intersection settings' search.</summary>
        Task<IReadOnlyList<NoticedElement>> NoticeAsync(
            IntersectionSettings settings,
            IProgressReporter? progress,
            CancellationToken cancellationToken = default);
    }
}
