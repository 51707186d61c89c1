// The example host that does Revit's part, and no more: it reads an add-in's .addin manifest, loads the assembly
// it names, starts the application with the stand-in's UIControlledApplication (Revit 2025), prints the ribbon,
// opens a model file as the active document, presses ribbon buttons (asking each one's availability class
// first; with none, a button is greyed out while no document is open), runs pending external events when idle,
// and shuts the application down.
//
// Usage: RevitHost <path-to.addin> <model.json> [button ...]   (a button is named by its name or its caption)
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: RevitHost <path-to.addin> <model.json> [button ...]");
    return 2;
}

// Revit reads every AddIn of type Application in the manifest; a relative Assembly is relative to the manifest.
var manifestPath = Path.GetFullPath(args[0]);
List<(string Name, IExternalApplication Instance)> applications;
try
{
    applications = LoadApplications(manifestPath);
}
catch (Exception ex)
{
    Console.Error.WriteLine($"[Revit] The add-in manifest '{manifestPath}' could not be loaded: {Describe(ex)}");
    return 1;
}

var controlled = new UIControlledApplication("2025");
var started = new List<(string Name, IExternalApplication Instance)>();
foreach (var (name, application) in applications)
{
    Console.WriteLine($"[Revit] OnStartup: {name}");
    if (Try($"{name}.OnStartup", () => application.OnStartup(controlled), out var result))
    {
        Console.WriteLine($"[Revit] OnStartup returned {result}.");
        if (result != Result.Failed)
        {
            started.Add((name, application));
        }
    }
}

var buttons = PrintRibbon(controlled);

var ui = new UIApplication(controlled.Application);
Console.WriteLine($"[Revit] Opening {Path.GetFullPath(args[1])}");
var opened = Try("opening the model", () => ui.OpenAndActivateDocument(args[1]), out _);
if (opened)
{
    Console.WriteLine($"[Revit] Active document: {ui.ActiveUIDocument!.Document.Title}");
    Idle(ui);
}

var missing = 0;
foreach (var wanted in args.Skip(2))
{
    var button = buttons.Find(b => Matches(b, wanted));
    if (button is null)
    {
        Console.WriteLine($"[Revit] No ribbon button is called '{wanted}'.");
        missing++;
        continue;
    }
    Press(button, ui);
    Idle(ui);
}

if (opened)
{
    ui.CloseActiveDocument();
}
foreach (var (name, application) in started)
{
    Console.WriteLine($"[Revit] OnShutdown: {name}");
    if (Try($"{name}.OnShutdown", () => application.OnShutdown(controlled), out var result))
    {
        Console.WriteLine($"[Revit] OnShutdown returned {result}.");
    }
}
return missing == 0 ? 0 : 1;

static List<(string Name, IExternalApplication Instance)> LoadApplications(string manifestPath)
{
    var folder = Path.GetDirectoryName(manifestPath)!;
    var loaded = new List<(string, IExternalApplication)>();
    foreach (var addIn in XDocument.Load(manifestPath).Root!.Elements("AddIn"))
    {
        if ((string?)addIn.Attribute("Type") != "Application")
        {
            continue;
        }
        string Required(string element) =>
            addIn.Element(element)?.Value.Trim() is { Length: > 0 } value
                ? value
                : throw new InvalidDataException($"an AddIn has no <{element}>.");
        var assemblyPath = Path.GetFullPath(Path.Combine(folder, Required("Assembly")));
        var className = Required("FullClassName");
        if (!Guid.TryParse(Required("AddInId"), out var addInId))
        {
            throw new InvalidDataException($"the AddInId of {className} is not a GUID.");
        }
        var vendor = Required("VendorId");
        var name = addIn.Element("Name")?.Value.Trim() ?? className;
        Console.WriteLine($"[Revit] Loading {name} ({className}, AddInId {addInId}, vendor {vendor}) from {assemblyPath}");
        var type = Assembly.LoadFrom(assemblyPath).GetType(className, throwOnError: true)!;
        loaded.Add((name, (IExternalApplication)Activator.CreateInstance(type)!));
    }
    return loaded;
}

static List<PushButtonData> PrintRibbon(UIControlledApplication controlled)
{
    var buttons = new List<PushButtonData>();
    foreach (var tab in controlled.RibbonTabs)
    {
        Console.WriteLine($"Ribbon tab: {tab}");
        foreach (var panel in controlled.GetRibbonPanels(tab))
        {
            Console.WriteLine($"  Panel: {panel.Name}");
            foreach (var item in panel.GetItems())
            {
                if (item.Data is not PushButtonData data)
                {
                    Console.WriteLine(item.IsSeparator ? "    ----" : $"    {item.Data!.Name}");
                    continue;
                }
                buttons.Add(data);
                var availability = data.AvailabilityClassName.Length > 0 ? $" (available when {data.AvailabilityClassName})" : string.Empty;
                Console.WriteLine($"    [{Caption(data)}] {data.Name} -> {data.ClassName}{availability}");
            }
        }
    }
    Console.WriteLine($"Ribbon: {buttons.Count} buttons.");
    return buttons;
}

static void Press(PushButtonData button, UIApplication ui)
{
    Console.WriteLine($"[Revit] Pressing '{Caption(button)}' ({button.ClassName})");
    if (!Try($"{button.AvailabilityClassName}.IsCommandAvailable", () =>
            button.AvailabilityClassName.Length == 0
                ? ui.ActiveUIDocument is not null
                : ((IExternalCommandAvailability)Create(button.AssemblyName, button.AvailabilityClassName))
                .IsCommandAvailable(ui, new CategorySet()), out var available) || !available)
    {
        Console.WriteLine("[Revit] The button is greyed out: the command is not available now.");
        return;
    }
    var message = string.Empty;
    var elements = new ElementSet();
    if (Try(button.ClassName, () => ((IExternalCommand)Create(button.AssemblyName, button.ClassName))
            .Execute(new ExternalCommandData(ui), ref message, elements), out var result))
    {
        Console.WriteLine($"[Revit] The command returned {result}." + (message.Length > 0 ? $" Message: {message}" : string.Empty));
    }
}

// What Revit does when it goes idle: runs the external events raised since, until none is left.
static void Idle(UIApplication ui)
{
    // A handler that throws has left the queue; the events raised after it still run.
    var ran = 0;
    int count;
    while (!Try("an external event", () => ExternalEvent.RunPending(ui), out count) || count > 0)
    {
        ran += count;
    }
    if (ran > 0)
    {
        Console.WriteLine($"[Revit] Ran {ran} external event(s).");
    }
}

// Revit makes a new instance of the named class from the button's assembly each time it is asked.
static object Create(string assemblyPath, string className) =>
    Activator.CreateInstance(Assembly.LoadFrom(assemblyPath).GetType(className, throwOnError: true)!)!;

// Runs add-in code as Revit does: an exception that escapes is reported and Revit carries on.
static bool Try<T>(string what, Func<T> call, out T value)
{
    try
    {
        value = call();
        return true;
    }
    catch (Exception ex)
    {
        Console.WriteLine($"[Revit] An exception escaped {what}: {Describe(ex)}");
        value = default!;
        return false;
    }
}

static string Describe(Exception ex)
{
    while (ex is TargetInvocationException { InnerException: { } inner })
    {
        ex = inner;
    }
    var text = $"{ex.GetType().FullName}: {ex.Message.Trim()}";
    for (var inner = ex.InnerException; inner is not null; inner = inner.InnerException)
    {
        text += $"{Environment.NewLine}  ---> {inner.GetType().FullName}: {inner.Message.Trim()}";
    }
    var at = ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
    return at is null ? text : $"{text}{Environment.NewLine}  {at}";
}

static string Caption(PushButtonData button) => button.Text.Replace("\r\n", " ").Replace('\n', ' ');

static bool Matches(PushButtonData button, string wanted) =>
    string.Equals(button.Name, wanted, StringComparison.OrdinalIgnoreCase)
    || string.Equals(Caption(button), wanted, StringComparison.OrdinalIgnoreCase);
