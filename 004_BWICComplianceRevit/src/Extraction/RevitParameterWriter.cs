using System.Diagnostics;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Versioning;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;
using RevitDocument = Autodesk.Revit.DB.Document;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Writes compliance results back to the active document in one Revit
/// transaction.
///
/// ── LOUD, NOT SILENT ────────────────────────────────────────────────
///
/// A value that cannot be set has to come back as a number, with a
/// name and a reason, not be swallowed.
///
/// ── ONE TRANSACTION, OR NONE ─────────────────────────────────────────
///
/// A batch either lands or it doesn't. A cancelled writeback is
/// therefore a cancelled writeback — nothing stays.
///
/// Skipping a value that already reads exactly as asked for is *not* a
/// failure: a parameter that is already right is reported separately
/// from failures for that reason.
/// </summary>
internal sealed class RevitParameterWriter : IParameterWriter
{
    public const string TransactionName = "BWIC Compliance — write results";

    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly IAppLogger _logger;

    public RevitParameterWriter(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _logger = logger?.ForScope(nameof(RevitParameterWriter))
            ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<ParameterWriteReport> WriteAsync(
        IReadOnlyList<OpeningParameterWrites> writes,
        ParameterWriteSettings settings,
        IProgressReporter? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(writes);
        ArgumentNullException.ThrowIfNull(settings);

        // An empty batch returns before reaching the Revit thread, so no transaction is opened for
        // nothing.
        if (writes.Count == 0)
            return Task.FromResult(ParameterWriteReport.NothingToDo);

        // Substituting the null reporter lets the Revit-thread code call progress without null
        // checks.
        var reporter = progress ?? NullProgressReporter.Instance;

        return _taskRunner.RunAsync(
            context => Write(context, writes, settings, reporter, cancellationToken),
            cancellationToken);
    }

    // ── Revit thread ────────────────────────────────────────────────

    private ParameterWriteReport Write(
        IRevitContext context,
        IReadOnlyList<OpeningParameterWrites> writes,
        ParameterWriteSettings settings,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        // The cast assumes the task runner always hands over a RevitContext; any other
        // IRevitContext throws InvalidCastException here.
        var document = ((RevitContext)context).Document;

        if (document is null)
            return Abandoned("No document is open.");

        if (document.IsLinked)
            return Abandoned("The active document is a link, which cannot be edited from here.");

        var clock = Stopwatch.StartNew();
        var outcomes = new List<OpeningWriteOutcome>(writes.Count);

        // Which parameters were ever found/missing across the whole batch,
        // so one absent parameter is reported once rather than once per
        // opening.
        var everFound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var everMissing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        progress.BeginStage("Writing results to the model", writes.Count);

        using (var transaction = new Transaction(document, TransactionName))
        {
            if (transaction.Start() != TransactionStatus.Started)
                return Abandoned("Revit would not start a transaction. Another command may still be running.");

            try
            {
                foreach (var write in writes)
                {
                    // Checked before each opening, so a cancel stops between openings and the
                    // rollback below undoes every value already set.
                    cancellationToken.ThrowIfCancellationRequested();

                    outcomes.Add(WriteOne(document, write, settings, everFound, everMissing));

                    progress.Advance(1, write.OpeningMark);
                }
            }
            catch (OperationCanceledException)
            {
                // Rolling back is what keeps a cancelled batch from leaving partial values;
                // returning without it would leave the open transaction to be disposed.
                transaction.RollBack();

                _logger.Info("The parameter write was cancelled and rolled back.");

                return Abandoned("The write was cancelled.");
            }
            catch (ApplicationException ex)
            {
                transaction.RollBack();

                _logger.Warn("The parameter write failed and was rolled back: " + ex.Message);

                return Abandoned("Revit rejected the change: " + ex.Message);
            }

            // A failed commit is reported as abandoned, so outcomes gathered so far are discarded
            // rather than shown as written.
            if (transaction.Commit() != TransactionStatus.Committed)
                return Abandoned("Revit did not commit the change.");
        }

        // Stage is only ended on success; abandoned paths return without calling EndStage.
        progress.EndStage(clock.Elapsed);
        clock.Stop();

        // A parameter that turned up on no opening is genuinely absent;
        // one that turned up on some is only absent on the others and is
        // not reported as not bound.
        everMissing.ExceptWith(everFound);

        var notBoundSorted = new List<string>(everMissing);
        notBoundSorted.Sort(StringComparer.OrdinalIgnoreCase);

        // Failures on single values still count as a committed batch; only whole-batch problems
        // come back as not committed.
        var report = new ParameterWriteReport(outcomes, notBoundSorted, committed: true);

        _logger.Info(
            $"Wrote {report.ValuesWritten} value(s) to {report.OpeningsWritten} opening(s) " +
            $"({report.ValuesSkipped} already correct, {report.ValuesFailed} could not be " +
            $"written, {notBoundSorted.Count} parameter(s) not bound) in {clock.ElapsedMilliseconds} ms.");

        return report;
    }

    private OpeningWriteOutcome WriteOne(
        RevitDocument document,
        OpeningParameterWrites write,
        ParameterWriteSettings settings,
        HashSet<string> everFound,
        HashSet<string> everMissing)
    {
        var failures = new List<ParameterWriteFailure>();
        var written = 0;
        var skipped = 0;

        // The opening can have been deleted since the scan. Say so, rather
        // than reporting every value as "parameter not found", which
        // would send the person hunting for the wrong problem.
        var element = FindElement(document, write);

        // Every value of a vanished element gets its own ElementMissing failure, and none is added to
        // everMissing, so a deleted opening never makes a parameter look unbound.
        if (element is null)
        {
            foreach (var value in write.Values)
                failures.Add(new ParameterWriteFailure(
                    value.ParameterName, ParameterWriteProblem.ElementMissing,
                    "The element is no longer in the model."));

            return new OpeningWriteOutcome(write.Ref, write.OpeningMark, 0, 0, failures);
        }

        foreach (var value in write.Values)
        {
            var parameter = element.LookupParameter(value.ParameterName);

            if (parameter is null)
            {
                // Recorded before failing, so the batch-wide sets can later decide whether this
                // parameter is absent everywhere.
                everMissing.Add(value.ParameterName);
                failures.Add(new ParameterWriteFailure(
                    value.ParameterName, ParameterWriteProblem.NotPresent, null));

                continue;
            }

            // Added as soon as the parameter exists, even if it then fails as read-only or wrong
            // type, so it is never reported as not bound.
            everFound.Add(value.ParameterName);

            if (parameter.IsReadOnly)
            {
                failures.Add(new ParameterWriteFailure(
                    value.ParameterName, ParameterWriteProblem.ReadOnly,
                    "The parameter is read-only on this family."));

                continue;
            }

            // Compliance values are text; a parameter of any other storage
            // type is reported rather than converted.
            if (parameter.StorageType != StorageType.String)
            {
                failures.Add(new ParameterWriteFailure(
                    value.ParameterName, ParameterWriteProblem.WrongStorageType,
                    $"The parameter holds {parameter.StorageType}, not text. " +
                    "Compliance values are written as text and are not converted."));

                continue;
            }

            // A value that already reads as asked for is not rewritten,
            // so re-running the check on a model that is already right
            // does not touch it.
            if (settings.SkipUnchanged && Same(parameter, value.Value))
            {
                skipped++;
                continue;
            }

            try
            {
                // Set returning false is a failure with no message, kept distinct from a thrown
                // rejection whose message is carried.
                if (parameter.Set(value.Value))
                    written++;
                else
                    failures.Add(new ParameterWriteFailure(
                        value.ParameterName, ParameterWriteProblem.Rejected, null));
            }
            catch (ApplicationException ex)
            {
                failures.Add(new ParameterWriteFailure(
                    value.ParameterName, ParameterWriteProblem.Rejected, ex.Message));
            }
        }

        return new OpeningWriteOutcome(write.Ref, write.OpeningMark, written, skipped, failures);
    }

    /// <summary>
    /// The opening an id refers to, or <c>null</c> if it is no longer
    /// there. Link ids are never resolvable from here, and <c>null</c>
    /// is the answer for them, not an exception.
    /// </summary>
    private Element? FindElement(RevitDocument document, OpeningParameterWrites write)
    {
        // A link id is not resolvable from this document at all.
        if (write.Ref.IsFromLink)
            return null;

        // A blank unique id cannot name an element, so it is treated the same as a deleted one.
        if (string.IsNullOrWhiteSpace(write.Ref.UniqueId))
            return null;

        try
        {
            var element = document.GetElement(write.Ref.UniqueId);

            // A stale handle that is no longer a valid object counts as gone, just like a lookup
            // that returns nothing.
            return element is { IsValidObject: true } ? element : null;
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Ordinal, deliberately: "Not satisfied" and "Not  satisfied"
    /// (double space) are different records, and treating a difference
    /// in whitespace as "unchanged" would quietly leave the double
    /// space in the model.
    /// </summary>
    private static bool Same(Parameter parameter, string value)
        => string.Equals(parameter.AsString() ?? string.Empty, value ?? string.Empty, StringComparison.Ordinal);

    private static ParameterWriteReport Abandoned(string because)
        => new(Array.Empty<OpeningWriteOutcome>(), Array.Empty<string>(), committed: false, because);
}
