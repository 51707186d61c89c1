using System;
using System.Threading;
using System.Threading.Tasks;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Runs work on Revit's API thread, which is the only thread that may touch the model. Work is
    /// queued and run when Revit next lets it, unless the caller is already inside a scope that can
    /// run it inline.
    /// </summary>
    public interface IRevitTaskRunner
    {
        /// <summary>Whether the caller is on Revit's API thread.</summary>
        bool IsOnRevitThread { get; }

        /// <summary>
        /// Whether work asked for now runs at once on this thread. When false on Revit's thread,
        /// blocking on a queued task would hang Revit: the thread that must run it is the one waiting.
        /// </summary>
        bool CanRunInline { get; }

        /// <summary>Runs <paramref name="work"/> on Revit's thread and returns its result.</summary>
        Task<T> RunAsync<T>(Func<IRevitContext, T> work, CancellationToken cancellationToken = default);

        /// <summary>Runs <paramref name="work"/> on Revit's thread.</summary>
        Task RunAsync(Action<IRevitContext> work, CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs <paramref name="work"/> inside one transaction named <paramref name="transactionName"/>:
        /// committed when the work returns, rolled back when it throws.
        /// </summary>
        Task RunTransactionAsync(string transactionName, Action<IRevitContext> work, CancellationToken cancellationToken = default);
    }
}
