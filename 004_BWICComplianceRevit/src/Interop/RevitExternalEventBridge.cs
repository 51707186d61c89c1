using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Revit.Interop;

/// <summary>
/// The single crossing point from the async world into Revit's single thread.
///
/// <para>
/// The Revit API is not thread safe, so it must not be called from whatever
/// thread a task happens to resume on. Instead an <see cref="ExternalEvent"/>
/// marshals this registered <see cref="IExternalEventHandler"/> into Revit's
/// API context, the handler drains a queue of work items, and each work item
/// carries a <see cref="TaskCompletionSource{TResult}"/> the caller's task waits on.
/// </para>
///
/// The event is registered once at construction and never changes.
///
/// <para>
/// One event is raised per work item, and the handler drains the whole queue,
/// which preserves both ordering and every item's completion source.
/// </para>
///
/// A work item whose caller's token has fired by the time Revit runs it is
/// cancelled rather than executed, and on disposal everything still queued is
/// failed so no caller is left waiting.
/// </summary>
internal sealed class RevitExternalEventBridge : IExternalEventHandler, IRevitTaskRunner, IDisposable
{
    private readonly ConcurrentQueue<IRevitWorkItem> _queue = new();
    private readonly ExternalEvent _externalEvent;
    private readonly IAppLogger _logger;
    /// <summary>
    /// Captured in the constructor, so the bridge must be constructed on Revit's thread;
    /// IsOnRevitThread compares against this value.
    /// </summary>
    private readonly int _revitThreadId;

    // The application while work is executing inline, on Revit's thread.
    // Only ever written on that thread, by EnterInlineScope and its scope's
    // disposal, so it needs no locking.
    private UIApplication _inlineApplication;

    private bool _disposed;

    public RevitExternalEventBridge(IAppLogger logger)
    {
        _logger = logger?.ForScope(nameof(RevitExternalEventBridge)) ?? throw new ArgumentNullException(nameof(logger));
        _revitThreadId = Thread.CurrentThread.ManagedThreadId;
        // ExternalEvent.Create has to be called from within Revit's API context, which is the same
        // thread the id above is taken from.
        _externalEvent = ExternalEvent.Create(this);
    }

    public bool IsOnRevitThread => Thread.CurrentThread.ManagedThreadId == _revitThreadId;

    /// <summary>
    /// True only while an inline <see cref="EnterInlineScope"/> is open.
    ///
    /// An UNDERESTIMATE by design: false means "marshal, which always works",
    /// true means "the call is provably safe inline", so the worst a stale value
    /// can do is observe false during an open inline window and queue one item
    /// the caller did not strictly need to wait for. Never the reverse.
    /// </summary>
    public bool CanRunInline => _inlineApplication != null && IsOnRevitThread;

    public Task<T> RunAsync<T>(Func<IRevitContext, T> work, CancellationToken cancellationToken = default)
    {
        if (work == null) throw new ArgumentNullException(nameof(work));
        ThrowIfDisposed();

        if (cancellationToken.IsCancellationRequested)
        {
            // A token that has already fired returns a cancelled task without queuing anything or
            // raising the event.
            return CanceledTask<T>(cancellationToken);
        }

        var inline = _inlineApplication;
        if (inline != null && IsOnRevitThread)
        {
            // Safe to run now: this is on Revit's thread, so queuing and raising
            // the external event would add a full UI round-trip and still
            // resolve to the same thread in the end.
            try
            {
                // The work runs synchronously, so the returned task is already complete and a
                // blocking caller does not wait.
                return Task.FromResult(work(new RevitContext(inline)));
            }
            catch (OperationCanceledException)
            {
                // Cancellation thrown by the work is reported against the caller's token, the same
                // way a queued item reports it.
                return CanceledTask<T>(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.Error("Inline work failed on the Revit thread.", ex);
                // Failures come back as a faulted task rather than an exception, so inline and
                // queued callers see the same shape.
                var failed = new TaskCompletionSource<T>();
                failed.SetException(ex);
                return failed.Task;
            }
        }

        // RunContinuationsAsynchronously: otherwise the task completes on Revit's
        // thread and callers awaiting it inherit the wrong context.
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        _queue.Enqueue(new RevitWorkItem<T>(work, completion, cancellationToken, _logger));

        // One raise per item. Revit may coalesce raises, which is why Execute drains the whole
        // queue.
        _externalEvent.Raise();

        return completion.Task;
    }

    public Task RunAsync(Action<IRevitContext> work, CancellationToken cancellationToken = default)
    {
        if (work == null) throw new ArgumentNullException(nameof(work));

        // The void overload is the generic one returning null, so both share the inline path,
        // cancellation and error handling.
        return RunAsync<object>(context =>
        {
            work(context);
            return null;
        }, cancellationToken);
    }

    /// <summary>
    /// Runs mutations inside one transaction. For the rule engine: N rules, ONE
    /// transaction, ONE undo entry - "BWIC Check Building" must be a single
    /// Ctrl+Z regardless of how many elements it touched.
    /// </summary>
    public Task RunTransactionAsync(string transactionName, Action<IRevitContext> work, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(transactionName)) throw new ArgumentException("A transaction name is required.", nameof(transactionName));
        if (work == null) throw new ArgumentNullException(nameof(work));

        return RunAsync<object>(context =>
        {
            // The cast holds because this bridge only ever hands work a RevitContext.
            var document = ((RevitContext)context).Document;
            if (document == null) throw new InvalidOperationException("A transaction requires an open document.");

            // The transaction lives inside the work item, so it starts and ends on Revit's thread
            // within one API context.
            using var transaction = new Transaction(document, transactionName);
            transaction.Start();
            try
            {
                work(context);
                transaction.Commit();
            }
            catch
            {
                // If Commit itself threw, the transaction may already have ended; RollBack is only
                // valid on one that is still open.
                if (transaction.HasStarted() && !transaction.HasEnded())
                {
                    transaction.RollBack();
                }
                throw;
            }

            return null;
        }, cancellationToken);
    }

    /// <summary>
    /// Declares that subsequent <see cref="RunAsync"/> calls on THIS thread are
    /// already executing on Revit's thread, so they may run inline.
    ///
    /// Marshalling through the external event from code that is itself running
    /// in Revit's API context would queue work behind the very thread waiting for
    /// it; running inline avoids that.
    ///
    /// The scope is a <b>using scope</b> (<see cref="IDisposable"/>): it resets
    /// where the caller puts it.
    /// </summary>
    /// <returns>Dispose to restore the previous state.</returns>
    internal IDisposable EnterInlineScope(UIApplication application)
    {
        if (application == null) throw new ArgumentNullException(nameof(application));

        // Nesting example: outer scope sets A, inner sets B; disposing the inner restores A,
        // disposing the outer restores null.
        var previous = _inlineApplication;
        _inlineApplication = application;
        return new InlineScope(this, previous);
    }

    /// <summary>
    /// Clears the inline marker when its scope ends.
    ///
    /// Restoring rather than nulling means scopes can nest without one of them
    /// corrupting the other. Must be disposed on Revit's thread - the marker is
    /// only meaningful there, and every reader checks
    /// <see cref="IsOnRevitThread"/> first.
    /// </summary>
    private sealed class InlineScope : IDisposable
    {
        private readonly RevitExternalEventBridge _owner;
        private readonly UIApplication _previous;

        public InlineScope(RevitExternalEventBridge owner, UIApplication previous)
        {
            _owner = owner;
            _previous = previous;
        }

        public void Dispose() => _owner._inlineApplication = _previous;
    }

    private static Task<T> CanceledTask<T>(CancellationToken cancellationToken)
    {
        var completion = new TaskCompletionSource<T>();
        completion.TrySetCanceled(cancellationToken);
        return completion.Task;
    }

    #region IExternalEventHandler

    /// <summary>Invoked by Revit on its own thread inside its API context.</summary>
    public void Execute(UIApplication application)
    {
        // Drain everything queued, not just one item: raises coalesce, so a
        // burst of RunAsync calls may result in fewer Execute invocations.
        while (_queue.TryDequeue(out var item) && item != null)
        {
            // Runs each item on this thread in dequeue order, so work queued earlier always runs
            // before work queued later.
            item.Execute(application);
        }
    }

    /// <summary>A display name for Revit's log. Carries no product data.</summary>
    public string GetName() => "BWIC Compliance";

    #endregion

    public void Dispose()
    {
        // Idempotent: a second Dispose does nothing.
        if (_disposed) return;
        _disposed = true;

        // Fail everything still waiting rather than leaving callers hung.
        while (_queue.TryDequeue(out var item) && item != null)
        {
            // Pending callers see ObjectDisposedException, not cancellation, so they can tell
            // shutdown apart from their own token.
            item.Cancel(new ObjectDisposedException(nameof(RevitExternalEventBridge)));
        }

        _externalEvent.Dispose();
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(RevitExternalEventBridge));
        }
    }

    #region Work items

    private interface IRevitWorkItem
    {
        void Execute(UIApplication application);
        void Cancel(Exception reason);
    }

    private sealed class RevitWorkItem<T> : IRevitWorkItem
    {
        private readonly Func<IRevitContext, T> _work;
        private readonly TaskCompletionSource<T> _completion;
        private readonly CancellationToken _cancellationToken;
        private readonly IAppLogger _logger;

        public RevitWorkItem(Func<IRevitContext, T> work, TaskCompletionSource<T> completion, CancellationToken cancellationToken, IAppLogger logger)
        {
            _work = work;
            _completion = completion;
            _cancellationToken = cancellationToken;
            _logger = logger;
        }

        public void Execute(UIApplication application)
        {
            // The token is checked only before the work starts; once running, stopping early
            // depends on the work observing the token.
            if (_cancellationToken.IsCancellationRequested)
            {
                _completion.TrySetCanceled(_cancellationToken);
                return;
            }

            try
            {
                var result = _work(new RevitContext(application));
                _completion.TrySetResult(result);
            }
            catch (OperationCanceledException)
            {
                // Reported against the caller's token even if the OperationCanceledException came
                // from some other token.
                _completion.TrySetCanceled(_cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.Error("Work item failed on the Revit thread.", ex);
                _completion.TrySetException(ex);
            }
        }

        /// <summary>
        /// Used only at disposal; TrySet means an item that has already finished is left as it was.
        /// </summary>
        public void Cancel(Exception reason) => _completion.TrySetException(reason);
    }

    #endregion
}
