/*
 * Reads and sets one text parameter on Revit openings, running all model access on the Revit
 * thread through the task runner. The public methods check their arguments on the caller's thread
 * and then hand Read or Write to the runner. Write opens a single transaction and calls WriteOne
 * for each planned entry. WriteOne updates the shared counters and failure list by ref. If the
 * loop is cancelled or Revit throws, the whole transaction is rolled back. After a commit, the
 * report also says whether the parameter was found on no element at all. Read gives the current
 * values a write would replace, so they can be shown first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Versioning;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// <see cref="IPackageWriter"/> for Revit — one transaction, named <c>BWIC Compliance — write
/// packages</c>, so a whole accepted fill is one undo step.
/// </summary>
/// <remarks>
/// <para>
/// <b>Read and write are two calls.</b> Reading reports each opening's current package, so what a
/// write would change can be shown before it happens.
/// </para>
/// <para>
/// <b>Only text parameters are written.</b> Each parameter is checked for being read-only and for
/// holding text before it is set, and one that cannot be written is recorded as a failure rather
/// than stopping the rest.
/// </para>
/// </remarks>
internal sealed class RevitPackageWriter : IPackageWriter
{
    /// <summary>
    /// Set once in the constructor. The task runner carries every Read and Write onto the Revit
    /// thread, and the version adapter turns each element's id into the value stored in the
    /// returned ElementRef.
    /// </summary>
    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly IAppLogger _logger;

    /// <summary>The transaction's name, in the user's undo history.</summary>
    public const string TransactionName = "BWIC Compliance — write packages";

    /// <summary>
    /// Creates a writer.
    /// </summary>
    /// <param name="taskRunner">Revit-thread marshalling.</param>
    /// <param name="versionAdapter">Resolves each element's id in the host.</param>
    /// <param name="logger"><c>App.Revit.Extraction</c>.</param>
    public RevitPackageWriter(IRevitTaskRunner taskRunner, IRevitVersionAdapter versionAdapter, IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        // A null logger throws, and so does a logger whose ForScope returns null, because the ??
        // applies to the scoped result.
        _logger = logger?.ForScope(nameof(RevitPackageWriter)) ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<PackageInstance>> ReadAsync(
        IReadOnlyList<ElementRef> openings,
        string parameterName,
        CancellationToken cancellationToken = default)
    {
        // Checked here so a null list throws on the calling thread, before any marshalling; a null
        // parameter name is allowed and is treated as empty inside Read.
        if (openings is null)
        {
            throw new ArgumentNullException(nameof(openings));
        }

        // The token goes both to the runner and into Read, so the loop can stop between openings
        // once it is running.
        return _taskRunner.RunAsync(context => Read(context, openings, parameterName, cancellationToken), cancellationToken);
    }

    /// <inheritdoc />
    public Task<PackageWriteReport> WriteAsync(PackageWritePlan plan, CancellationToken cancellationToken = default)
    {
        if (plan is null)
        {
            throw new ArgumentNullException(nameof(plan));
        }

        // A plan with no work returns at once, without reaching the Revit thread or opening a
        // transaction.
        if (!plan.HasWork)
        {
            return Task.FromResult(PackageWriteReport.NothingToDo);
        }

        return _taskRunner.RunAsync(context => Write(context, plan, cancellationToken), cancellationToken);
    }

    private IReadOnlyList<PackageInstance> Read(
        IRevitContext context,
        IReadOnlyList<ElementRef> openings,
        string parameterName,
        CancellationToken cancellationToken)
    {
        var document = ((RevitContext)context).Document;
        var instances = new List<PackageInstance>();

        // No document, or a linked one, gives an empty list rather than an error.
        if (document is null || document.IsLinked)
        {
            return instances;
        }

        // After trimming, an empty name still lists every opening found, each with Current null.
        var parameter = (parameterName ?? string.Empty).Trim();

        foreach (var opening in openings)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Null, linked and blank-id openings are dropped silently, so the result can be
            // shorter than the input; the count logged at the end shows the gap.
            if (opening is null || opening.IsFromLink || string.IsNullOrWhiteSpace(opening.UniqueId))
            {
                continue;
            }

            var element = document.GetElement(opening.UniqueId.Trim());
            if (element is null || !element.IsValidObject)
            {
                continue;
            }

            // A parameter that is missing or does not hold text is reported as Current=null.
            string? current = null;
            if (parameter.Length > 0)
            {
                var found = element.LookupParameter(parameter);
                if (found is not null && found.StorageType == StorageType.String)
                {
                    current = found.AsString();
                }
            }

            // The ref is rebuilt from the element itself, so its UniqueId is the model's own. The
            // family and type names both come from the element's type, and each is empty when no
            // ElementType is found.
            instances.Add(new PackageInstance(
                new ElementRef(element.UniqueId, _versionAdapter.GetElementIdValue(element.Id)),
                FamilyNameOf(document, element),
                current,
                TypeNameOf(document, element)));
        }

        _logger.Info(instances.Count + " of " + openings.Count + " opening(s) are in the model.");
        return instances;
    }

    private PackageWriteReport Write(
        IRevitContext context,
        PackageWritePlan plan,
        CancellationToken cancellationToken)
    {
        var document = ((RevitContext)context).Document;
        if (document is null)
        {
            // Refusals before the transaction starts report zero counts and no failures.
            return new PackageWriteReport(0, 0, Array.Empty<PackageWriteFailure>(), WasCommitted: false,
                RefusalReason: "There is no open model to write to.");
        }

        if (document.IsLinked)
        {
            return new PackageWriteReport(0, 0, Array.Empty<PackageWriteFailure>(), WasCommitted: false,
                RefusalReason: "The open document is a link, and a link cannot be written to.");
        }

        // These are shared with WriteOne by ref. Each write that runs lands in exactly one of
        // written, skipped or failures, so the three add up to the number of writes processed.
        var failures = new List<PackageWriteFailure>();
        var written = 0;
        var skipped = 0;
        // Set to true as soon as any element has the parameter, even if that write then fails as
        // read-only or not text.
        var anyParameterFound = false;

        using var transaction = new Transaction(document, TransactionName);

        if (transaction.Start() != TransactionStatus.Started)
        {
            return new PackageWriteReport(0, 0, Array.Empty<PackageWriteFailure>(), WasCommitted: false,
                RefusalReason: "Revit would not start a transaction.");
        }

        // Only cancellation and Revit exceptions end the loop; every per-element problem is
        // recorded inside WriteOne instead.
        try
        {
            foreach (var write in plan.Writes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                WriteOne(document, write, failures, ref written, ref skipped, ref anyParameterFound);
            }
        }
        catch (OperationCanceledException)
        {
            // Rolling back undoes the values already set in this loop, so the counts are reported
            // as zero, while the failures gathered so far are kept.
            transaction.RollBack();
            return new PackageWriteReport(0, 0, failures, WasCommitted: false,
                RefusalReason: "The write was cancelled, so nothing was changed.");
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            transaction.RollBack();
            return new PackageWriteReport(0, 0, failures, WasCommitted: false,
                RefusalReason: "Revit refused the change: " + exception.Message);
        }

        if (transaction.Commit() != TransactionStatus.Committed)
        {
            // A failed commit also reports zero counts, since nothing reached the model.
            return new PackageWriteReport(0, 0, failures, WasCommitted: false,
                RefusalReason: "Revit did not commit the change.");
        }

        // For example, with three writes where every element lacks the parameter, there are three
        // NotPresent failures and the flag is true. The Count check keeps an empty write list from
        // raising it.
        _logger.Info("Wrote " + written + " package value(s), skipped " + skipped + ", " + failures.Count + " failure(s).");

        // When the plan asked for real work but the parameter is missing from every element, the
        // report says so.
        return new PackageWriteReport(written, skipped, failures,
            WasCommitted: true,
            RefusalReason: null,
            ParameterWasNotFound: !anyParameterFound && plan.Writes.Count > 0);
    }

    /// <summary>
    /// Writes one value, recording why it did not happen rather than throwing — one element a user
    /// cannot edit must not leave the other seven packages unwritten.
    /// </summary>
    private void WriteOne(
        Document document,
        PackageWrite write,
        List<PackageWriteFailure> failures,
        ref int written,
        ref int skipped,
        ref bool anyParameterFound)
    {
        // A deleted element and an invalid one are both reported as ElementMissing.
        var element = document.GetElement(write.Ref.UniqueId);
        if (element is null || !element.IsValidObject)
        {
            failures.Add(new PackageWriteFailure(
                write.Ref,
                write.FamilyName,
                ParameterWriteProblem.ElementMissing,
                "The element is no longer in the model."));
            return;
        }

        var parameter = element.LookupParameter(write.ParameterName);
        if (parameter is null)
        {
            failures.Add(new PackageWriteFailure(
                write.Ref,
                write.FamilyName,
                ParameterWriteProblem.NotPresent,
                "'" + write.ParameterName + "' is not on this element."));
            return;
        }

        // This comes before the read-only and storage checks, so a parameter that exists but
        // cannot be written still counts as found.
        anyParameterFound = true;

        // A read-only parameter is refused, never attempted.
        if (parameter.IsReadOnly)
        {
            failures.Add(new PackageWriteFailure(
                write.Ref,
                write.FamilyName,
                ParameterWriteProblem.ReadOnly,
                "'" + write.ParameterName + "' is read-only on this element."));
            return;
        }

        if (parameter.StorageType != StorageType.String)
        {
            failures.Add(new PackageWriteFailure(
                write.Ref,
                write.FamilyName,
                ParameterWriteProblem.WrongStorageType,
                "'" + write.ParameterName + "' does not hold text."));
            return;
        }

        // A null current value compares as empty, so writing an empty value to an unset parameter
        // is skipped. The comparison is ordinal, so "Mech" to "MECH" is written.
        if (string.Equals(parameter.AsString() ?? string.Empty, write.Value, StringComparison.Ordinal))
        {
            skipped++;
            return;
        }

        try
        {
            // A false return and a thrown Revit exception are both recorded as Rejected; only the
            // message differs.
            if (parameter.Set(write.Value))
            {
                written++;
            }
            else
            {
                failures.Add(new PackageWriteFailure(
                    write.Ref,
                    write.FamilyName,
                    ParameterWriteProblem.Rejected,
                    "Revit refused the value."));
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            failures.Add(new PackageWriteFailure(
                write.Ref,
                write.FamilyName,
                ParameterWriteProblem.Rejected,
                exception.Message));
        }
    }

    /// <summary>
    /// Looks the type up again on each call; TypeNameOf does the same lookup for the type's own
    /// name.
    /// </summary>
    internal static string FamilyNameOf(Document document, Element element)
    {
        var type = document.GetElement(element.GetTypeId()) as ElementType;
        return type?.FamilyName ?? string.Empty;
    }

    internal static string TypeNameOf(Document document, Element element)
    {
        var type = document.GetElement(element.GetTypeId()) as ElementType;
        return type?.Name ?? string.Empty;
    }
}
