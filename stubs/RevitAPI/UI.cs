// Stand-in for the Revit API: Revit cannot run here, so this holds only what the add-in calls.
// The host that creates UIControlledApplication reads the ribbon panels back from it.

using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI;

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

public interface IExternalCommandAvailability
{
    bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
}

public class UIApplication { }

public class ExternalCommandData { }

public class UIControlledApplication
{
    private readonly List<RibbonPanel> _panels = new();

    public RibbonPanel CreateRibbonPanel(string panelName)
    {
        var panel = new RibbonPanel(panelName);
        _panels.Add(panel);
        return panel;
    }

    public List<RibbonPanel> GetRibbonPanels() => new(_panels);
}

public class RibbonPanel(string name)
{
    private readonly List<PushButtonData> _items = new();

    public string Name { get; } = name;

    public void AddItem(PushButtonData itemData) => _items.Add(itemData);

    public IList<PushButtonData> GetItems() => _items.AsReadOnly();
}

public class PushButtonData(string name, string text, string assemblyName, string className)
{
    public string Name { get; } = name;
    public string Text { get; } = text;
    public string AssemblyName { get; } = assemblyName;
    public string ClassName { get; } = className;
    public string? AvailabilityClassName { get; set; }
}

/// <summary>No dialog can open here, so Show writes the title and the main instruction to the console.</summary>
public static class TaskDialog
{
    public static void Show(string title, string mainInstruction)
    {
        Console.WriteLine($"[TaskDialog] {title}");
        Console.WriteLine(mainInstruction);
    }
}
