// Plays Revit's part: reads BonusToolsLoader.addin from its own folder, starts the application it
// names, runs each ribbon button and each stub class named on the command line, then shuts down.
// Usage: dotnet run --project examples/RevitHost -- [ExtCmd_89_OpenViews ...]
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

string dir = AppContext.BaseDirectory;
XElement addIn = XDocument.Load(Path.Combine(dir, "BonusToolsLoader.addin")).Root!.Element("AddIn")!;
Assembly loader = Assembly.LoadFrom(Path.Combine(dir, addIn.Element("Assembly")!.Value));
var app = (IExternalApplication)Activator.CreateInstance(loader.GetType(addIn.Element("FullClassName")!.Value, true)!)!;

var uiControlled = new UIControlledApplication();
Console.WriteLine($"OnStartup: {app.OnStartup(uiControlled)}");

foreach (RibbonPanel panel in uiControlled.GetRibbonPanels())
{
    foreach (PushButtonData button in panel.GetItems())
    {
        Assembly assembly = Assembly.LoadFrom(button.AssemblyName);
        var availability = (IExternalCommandAvailability)Activator.CreateInstance(assembly.GetType(button.AvailabilityClassName!, true)!)!;
        Console.WriteLine($"{panel.Name} / {button.Text}: available {availability.IsCommandAvailable(new UIApplication(), new CategorySet())}");
        Run(assembly, button.ClassName);
    }
}

foreach (string stub in args)
    Run(loader, $"{loader.GetName().Name}.{stub}");

Console.WriteLine($"OnShutdown: {app.OnShutdown(uiControlled)}");

static void Run(Assembly assembly, string className)
{
    var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(className, true)!)!;
    string message = "";
    Result result = command.Execute(new ExternalCommandData(), ref message, new ElementSet());
    Console.WriteLine($"{className}: {result} {message}".TrimEnd());
}
