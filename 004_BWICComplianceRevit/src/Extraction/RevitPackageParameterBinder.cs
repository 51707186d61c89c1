using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Revit.Interop;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// <see cref="IPackageParameterBinder"/> for Revit — the write that offers to create the parameter
/// the briefing points at, or to extend it to the categories it was not bound to.
/// </summary>
/// <remarks>
/// <para>
/// <b>It is an instance parameter</b>, because it is the package <i>on that opening</i> — two
/// openings in the same room can belong to two packages.
/// </para>
/// <para>
/// <b>Categories Revit will not have are left out.</b> A category that does not allow bound
/// parameters is not put in the binding, and is named in the outcome instead.
/// </para>
/// <para>
/// <b>It never deletes a binding.</b> If the project already has the parameter bound to other
/// categories, those stay bound when the binding is extended.
/// </para>
/// </remarks>
internal sealed class RevitPackageParameterBinder : IPackageParameterBinder
{
    /// <summary>
    /// The shared-parameter group the definition goes in.
    /// </summary>
    public const string DefinitionGroupName = "BWIC Compliance";

    /// <summary>
    /// The transaction's name, in the user's undo history.
    /// </summary>
    public const string TransactionName = "BWIC Compliance — add package parameter";

    private readonly IRevitTaskRunner _taskRunner;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Creates a binder.
    /// </summary>
    /// <param name="taskRunner">Revit-thread marshalling.</param>
    /// <param name="logger"><c>App.Revit.Extraction</c>.</param>
    public RevitPackageParameterBinder(IRevitTaskRunner taskRunner, IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _logger = logger?.ForScope(nameof(RevitPackageParameterBinder)) ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public Task<PackageParameterState> InspectAsync(
        string parameterName,
        IReadOnlyList<ElementRef> openings,
        CancellationToken cancellationToken = default) =>
        _taskRunner.RunAsync(context => Inspect(context, parameterName, openings), cancellationToken);

    /// <inheritdoc />
    public Task<PackageParameterOutcome> BindAsync(
        string parameterName,
        IReadOnlyList<ElementRef> openings,
        CancellationToken cancellationToken = default) =>
        _taskRunner.RunAsync(context => Bind(context, parameterName, openings), cancellationToken);

    /// <summary>
    /// Reads whether the parameter already exists and which categories it covers.
    /// </summary>
    private PackageParameterState Inspect(IRevitContext context, string parameterName, IReadOnlyList<ElementRef> openings)
    {
        // The cast assumes every context handed in by the task runner is a RevitContext; any other
        // IRevitContext throws InvalidCastException here.
        var document = ((RevitContext)context).Document;
        // A null name is treated as empty, and trimming makes " Package " look up the same
        // parameter as "Package".
        var name = (parameterName ?? string.Empty).Trim();

        if (document is null)
        {
            return Unreadable(name, "there is no open model.");
        }

        if (name.Length == 0)
        {
            return Unreadable(name, "no parameter name is set.");
        }

        // Openings that are from links, deleted, or have no named category add nothing, so if
        // every opening is like that the state is unreadable.
        var categories = CategoriesOf(document, openings);
        if (categories.Count == 0)
        {
            return Unreadable(name, "the categories of the mapped openings could not be read.");
        }

        // One pass over the bindings, looking the definition up by name.
        Binding? existing = null;
        try
        {
            foreach (var pair in Bindings(document))
            {
                // The match is ordinal, so "package" and "Package" are separate parameters, and
                // the first definition with the name wins.
                if (pair.Key is not null && string.Equals(pair.Key.Name, name, StringComparison.Ordinal))
                {
                    existing = pair.Value;
                    break;
                }
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // A Revit failure while listing bindings becomes the reason in the state instead of
            // escaping the Revit thread.
            return Unreadable(name, "Revit would not list the project's parameters: " + exception.Message);
        }

        if (existing is null)
        {
            // Not bound yet, so every category the openings belong to is reported as missing.
            return new PackageParameterState(name, false, false, Array.Empty<string>(), Names(categories), BecauseNotFound: null);
        }

        // A type binding is reported as existing, with the second flag set and both category lists
        // empty, so no categories are offered for binding.
        if (existing is not InstanceBinding instance)
        {
            // A parameter bound to the type is a whole-project classification, and the coordinator
            // put it there on purpose. Rebinding it as an instance parameter would change it.
            return new PackageParameterState(name, true, true, Array.Empty<string>(), Array.Empty<string>(), BecauseNotFound: null);
        }

        var covered = new List<string>();
        var missing = new List<string>();
        var bound = instance.Categories;
        foreach (var category in categories)
        {
            // An instance binding with no category set counts every category as missing.
            if (bound is not null && bound.Contains(category.Value))
            {
                covered.Add(category.Key);
            }
            else
            {
                missing.Add(category.Key);
            }
        }

        // Both lists are sorted case-insensitively, so the same model always gives the same order.
        covered.Sort(StringComparer.OrdinalIgnoreCase);
        missing.Sort(StringComparer.OrdinalIgnoreCase);

        return new PackageParameterState(name, true, false, covered, missing, BecauseNotFound: null);
    }

    /// <summary>
    /// Binds the parameter, or extends an existing binding, to the categories the openings belong
    /// to. Runs on the Revit thread.
    /// </summary>
    private PackageParameterOutcome Bind(IRevitContext context, string parameterName, IReadOnlyList<ElementRef> openings)
    {
        var document = ((RevitContext)context).Document;
        var name = (parameterName ?? string.Empty).Trim();

        if (document is null || name.Length == 0)
        {
            return PackageParameterOutcome.Refused("There is no open model, or no parameter name is set.");
        }

        // Recomputed here: the plan from an hour ago knows which categories the mapped openings
        // were, not which ones have since been remapped, renamed, or deleted.
        var state = Inspect(context, name, openings);
        if (!state.CanBeCreated)
        {
            return PackageParameterOutcome.Refused(state.Describe());
        }

        // The categories are read again on the same thread, giving the same set Inspect checked.
        var allCategories = CategoriesOf(document, openings);
        var omitted = new List<string>();
        var allowed = document.Application.Create.NewCategorySet();
        foreach (var category in allCategories)
        {
            // A category that does not allow bound parameters is left out, and named in the outcome.
            if (category.Value.AllowsBoundParameters)
            {
                allowed.Insert(category.Value);
            }
            else
            {
                omitted.Add(category.Key);
            }
        }

        // Inspect already refused an empty category set, so reaching this point means every
        // category was omitted.
        if (allowed.IsEmpty)
        {
            return PackageParameterOutcome.Refused(
                "Revit does not allow a project parameter on " + string.Join(", ", omitted) +
                ", which is every category these openings belong to.");
        }

        // Every category the existing binding already covers is added to the new set, even ones no
        // current opening uses, so the binding only ever grows.
        if (state.IsBound)
        {
            // ReInsert replaces the binding, so the categories it already covers are kept.
            foreach (var pair in Bindings(document))
            {
                if (pair.Key is not null && string.Equals(pair.Key.Name, name, StringComparison.Ordinal)
                    && pair.Value is InstanceBinding current && current.Categories is not null)
                {
                    foreach (Category category in current.Categories)
                    {
                        allowed.Insert(category);
                    }

                    break;
                }
            }
        }

        ExternalDefinition? definition;
        try
        {
            // The definition is made before the transaction starts, because it writes a file
            // rather than the model.
            definition = DefinitionFor(document, name);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            return PackageParameterOutcome.Refused("The shared parameter could not be created: " + exception.Message);
        }
        catch (System.IO.IOException exception)
        {
            return PackageParameterOutcome.Refused("The shared parameter file could not be written: " + exception.Message);
        }

        if (definition is null)
        {
            return PackageParameterOutcome.Refused("Revit did not return a definition for '" + name + "'.");
        }

        using var transaction = new Transaction(document, TransactionName);
        if (transaction.Start() != TransactionStatus.Started)
        {
            return PackageParameterOutcome.Refused("Revit would not start a transaction.");
        }

        try
        {
            var binding = document.Application.Create.NewInstanceBinding(allowed);

            // ReInsert when the parameter is already bound, Insert when it is new.
            var bound = state.IsBound
                ? document.ParameterBindings.ReInsert(definition, binding, GroupTypeId.Data)
                : document.ParameterBindings.Insert(definition, binding, GroupTypeId.Data);

            // A false result is rolled back so the transaction leaves nothing half-bound.
            if (!bound)
            {
                transaction.RollBack();
                return PackageParameterOutcome.Refused("Revit refused to bind '" + name + "' to these categories.");
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            transaction.RollBack();
            return PackageParameterOutcome.Refused("Revit refused the binding: " + exception.Message);
        }

        if (transaction.Commit() != TransactionStatus.Committed)
        {
            return PackageParameterOutcome.Refused("Revit did not commit the new parameter.");
        }

        var covered = Names(allCategories);
        var omittedNote = omitted.Count == 0
            ? string.Empty
            : "\n\nRevit does not allow a project parameter on " + string.Join(", ", omitted) + ", so those were left out.";

        _logger.Info("Bound '" + name + "' as an instance parameter on " + string.Join(", ", covered) + ".");

        if (!state.IsBound)
        {
            return PackageParameterOutcome.WasCreated(
                "'" + name + "' was created as a text instance parameter on " + string.Join(", ", covered) + "." + omittedNote);
        }

        return PackageParameterOutcome.WasExtended(
            "'" + name + "' now also covers " + string.Join(", ", covered) + "." + omittedNote);
    }

    /// <summary>
    /// The definition for <paramref name="name"/>, in BWIC Compliance's own shared-parameter file.
    /// </summary>
    /// <remarks>
    /// The definition is given a GUID derived from its name, so the same name has the same identity
    /// in every project. The user's shared-parameters file path is restored afterwards.
    /// </remarks>
    private ExternalDefinition? DefinitionFor(Document document, string name)
    {
        var application = document.Application;
        // The user's path is read before the try, so the finally block can restore it even if
        // creating the file throws.
        var original = application.SharedParametersFilename;

        try
        {
            var file = SharedParameterFilePath();

            // OpenSharedParameterFile needs a file that already exists, so an empty one is created
            // on first use.
            if (!File.Exists(file))
            {
                var directory = Path.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The stream is disposed at once, so the handle is released before Revit opens the
                // file.
                using (File.Create(file))
                {
                }
            }

            application.SharedParametersFilename = file;

            var definitionFile = application.OpenSharedParameterFile();
            if (definitionFile is null)
            {
                return null;
            }

            // The group indexer gives null when the group is absent, and the group is then
            // created.
            var group = definitionFile.Groups[DefinitionGroupName] ?? definitionFile.Groups.Create(DefinitionGroupName);

            // One definition per package name, given an identity that is the same in every project.
            if (group.Definitions[name] is ExternalDefinition existing)
            {
                return existing;
            }

            using var options = new ExternalDefinitionCreationOptions(name, SpecTypeId.String.Text)
            {
                GUID = StableGuid(name),
                Visible = true,
                UserModifiable = true,
                Description = "The package or subcontractor responsible for this BWIC opening. Created by BWIC Compliance."
            };

            return group.Definitions.Create(options) as ExternalDefinition;
        }
        finally
        {
            // Put it back, so the user's own workflow is undisturbed.
            application.SharedParametersFilename = original;
        }
    }

    /// <summary>
    /// The shared-parameter file the definition is created in.
    /// </summary>
    internal static string SharedParameterFilePath() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "BWICCompliance",
            "shared-parameters",
            "BWICCompliance-SharedParameters.txt");

    /// <summary>
    /// A GUID that is the same every time, for the same name, on any machine — so a project that
    /// bound the parameter yesterday reads back unchanged today.
    /// </summary>
    /// <remarks>
    /// MD5 here gives an identity, not a signature.
    /// </remarks>
    internal static Guid StableGuid(string name)
    {
        using var md5 = MD5.Create();
        // MD5 gives 16 bytes, the exact length a Guid needs. The prefix keeps these GUIDs apart
        // from hashes of the bare name. The name is hashed as given and case matters, so "Package"
        // and "package" get different GUIDs.
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("BWICCompliance.PackageParameter:" + name)));
    }

    private static IEnumerable<KeyValuePair<Definition, Binding?>> Bindings(Document document)
    {
        var iterator = document.ParameterBindings.ForwardIterator();
        // The iterator is reset before the first MoveNext, so the walk always starts at the first
        // binding.
        iterator.Reset();
        while (iterator.MoveNext())
        {
            // An entry whose value is not a Binding yields null, which callers have to allow for.
            yield return new KeyValuePair<Definition, Binding?>(iterator.Key, iterator.Current as Binding);
        }
    }

    /// <summary>
    /// Each mapped opening's own category, by name — read once, so every opening is asked.
    /// </summary>
    private static IReadOnlyDictionary<string, Category> CategoriesOf(
        Document document,
        IReadOnlyList<ElementRef> openings)
    {
        // Keys ignore case, so two categories whose names differ only in case collapse into one,
        // and the last one read wins.
        var categories = new Dictionary<string, Category>(StringComparer.OrdinalIgnoreCase);

        if (openings is null)
        {
            return categories;
        }

        foreach (var opening in openings)
        {
            // Openings from a link are not elements of this document, so they are skipped.
            if (opening is null || opening.IsFromLink)
            {
                continue;
            }

            var category = document.GetElement(opening.UniqueId)?.Category;
            if (category is not null && !string.IsNullOrWhiteSpace(category.Name))
            {
                categories[category.Name] = category;
            }
        }

        return categories;
    }

    private static IReadOnlyList<string> Names(IReadOnlyDictionary<string, Category> categories)
    {
        var names = new List<string>(categories.Count);
        foreach (var pair in categories)
        {
            names.Add(pair.Key);
        }

        names.Sort(StringComparer.OrdinalIgnoreCase);
        return names;
    }

    private static PackageParameterState Unreadable(string name, string because) =>
        new(name, false, false, Array.Empty<string>(), Array.Empty<string>(), because);
}
