using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// Spends (or gives back) part of the licence's allowance on the licence server. No licensing
    /// client type crosses this port: the answer is a <see cref="UsageAnswer"/>.
    /// </summary>
    public interface IUsageConsumer
    {
        /// <summary>
        /// Consumes <paramref name="amount"/> of <paramref name="kind"/> for the project, under the
        /// caller's <paramref name="consumptionId"/> so a repeat is not counted twice; with
        /// <paramref name="release"/> the same consumption is given back.
        /// </summary>
        Task<UsageAnswer> ConsumeAsync(
            UsageKind kind,
            int amount,
            string projectId,
            string consumptionId,
            bool release = false,
            CancellationToken cancellationToken = default);
    }
}
