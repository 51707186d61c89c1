// A plain stand-in for Revit's API (Autodesk.Revit.UI.ExternalEvent): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI;

/// <summary>
/// Lets code outside Revit's API context (a modeless window, a task) ask for work to be run inside it: a raise
/// queues the event, and its handler runs when Revit next goes idle. Here the host says when that is, by calling
/// <see cref="RunPending"/>. Raises of an event that is already queued coalesce into one run.
/// </summary>
public class ExternalEvent : IDisposable
{
    private static readonly object Gate = new();

    // The raised events, in the order they were first raised; each at most once.
    private static readonly List<ExternalEvent> Queue = new();

    private readonly IExternalEventHandler _handler;
    private bool _disposed;

    private ExternalEvent(IExternalEventHandler handler)
    {
        _handler = handler;
    }

    /// <summary>Registers <paramref name="handler"/> as an event that can be raised.</summary>
    public static ExternalEvent Create(IExternalEventHandler handler)
    {
        if (handler is null)
        {
            throw new ArgumentNullException(nameof(handler));
        }
        return new ExternalEvent(handler);
    }

    /// <summary>Queues the handler to run when Revit is next idle. Safe from any thread.</summary>
    public ExternalEventRequest Raise()
    {
        lock (Gate)
        {
            if (_disposed)
            {
                return ExternalEventRequest.Denied;
            }
            if (Queue.Contains(this))
            {
                return ExternalEventRequest.Pending;
            }
            Queue.Add(this);
            return ExternalEventRequest.Accepted;
        }
    }

    /// <summary>Unregisters the event; a raise that has not run yet never runs.</summary>
    public void Dispose()
    {
        lock (Gate)
        {
            _disposed = true;
            Queue.Remove(this);
        }
    }

    /// <summary>
    /// What Revit does when it goes idle: runs, on the calling thread and in the order they were raised, the handler
    /// of every event queued before this call, with <paramref name="application"/>. An event raised while a handler
    /// runs waits for the next call. An exception from a handler comes out of this call; the events after it stay
    /// queued. Returns how many handlers ran.
    /// </summary>
    public static int RunPending(UIApplication application)
    {
        if (application is null)
        {
            throw new ArgumentNullException(nameof(application));
        }

        List<ExternalEvent> due;
        lock (Gate)
        {
            due = new List<ExternalEvent>(Queue);
        }

        var ran = 0;
        foreach (var raised in due)
        {
            lock (Gate)
            {
                // Disposed since the snapshot was taken.
                if (!Queue.Remove(raised))
                {
                    continue;
                }
            }
            raised._handler.Execute(application);
            ran++;
        }
        return ran;
    }
}
