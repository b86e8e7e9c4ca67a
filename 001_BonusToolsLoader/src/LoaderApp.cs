/*
 * Starts a Revit add-in in two stages and routes its ribbon commands to a main assembly loaded
 * separately. LoaderApp.OnStartup picks the folder holding BonusTools.dll and lets
 * UpdateApplicator swap in a staged build. It then hooks an AppDomain resolver, loads the main
 * assembly through BonusToolsLoadContext, publishes it in CommandDispatcher and hands startup to
 * its BonusTools.ExtApp type. Each ExtCmd class is an empty stub: when Revit runs one,
 * CommandStubBase finds the type with the same simple name in the BonusTools namespace of the
 * published assembly, creates it and calls its Execute. Until startup has published the assembly,
 * every stub returns Failed with a message.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// Bonus Tools — startup loader stub.
//
// It holds no feature code and only the command CLASS NAMES that ribbon panels
// bind to — method bodies forward to the real commands in BonusTools.dll
// through CommandDispatcher.

namespace BonusToolsLoader;

/// <summary>
/// Isolates a fixed set of Syncfusion assemblies in their own load context;
/// every other assembly is left to the default context.
/// </summary>
internal sealed class BonusToolsLoadContext : System.Runtime.Loader.AssemblyLoadContext
{
    /// <summary>
    /// Maps assembly names to file paths using the .deps.json file beside the main assembly, when
    /// there is one.
    /// </summary>
    private readonly System.Runtime.Loader.AssemblyDependencyResolver _resolver;
    /// <summary>
    /// Fallback folder for isolated assemblies that the resolver cannot map.
    /// </summary>
    private readonly string _baseDirectory;

    /// <summary>
    /// Not collectible, so the context and everything loaded into it stay for the rest of the
    /// process.
    /// </summary>
    public BonusToolsLoadContext(string mainAssemblyPath)
        : base("BonusTools", isCollectible: false)
    {
        _baseDirectory = System.IO.Path.GetDirectoryName(mainAssemblyPath)!;
        _resolver = new System.Runtime.Loader.AssemblyDependencyResolver(mainAssemblyPath);
    }

    private static readonly System.Collections.Generic.HashSet<string> IsolatedAssemblyNames =
        new(System.StringComparer.OrdinalIgnoreCase)
        {
            "Syncfusion.SfGrid.WPF", "Syncfusion.Data.WPF",
            "Syncfusion.Shared.WPF", "Syncfusion.Licensing",
        };

    /// <summary>
    /// The runtime calls this for references of assemblies loaded into this context, starting with
    /// BonusTools.dll.
    /// </summary>
    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // The set's comparer ignores case, so a request for syncfusion.licensing is isolated as
        // well.
        if (assemblyName.Name is null || !IsolatedAssemblyNames.Contains(assemblyName.Name))
            return null; // let the default context handle it

        // Returns null when the manifest has no entry, which leads to the folder probe below.
        string? path = _resolver.ResolveAssemblyToPath(assemblyName);
        if (path is not null)
            return LoadFromAssemblyPath(path);

        // Example: Syncfusion.Data.WPF maps to Syncfusion.Data.WPF.dll in the main assembly's
        // folder; if that file is absent too, null hands the request back to default loading.
        string candidate = System.IO.Path.Combine(_baseDirectory, assemblyName.Name + ".dll");
        return System.IO.File.Exists(candidate) ? LoadFromAssemblyPath(candidate) : null;
    }
}

internal static class CommandDispatcher
{
    /// <summary>
    /// Written by LoaderApp.OnStartup right after the main assembly loads. It stays null if startup
    /// failed before that point, which is the case CommandStubBase reports.
    /// </summary>
    public static Assembly? BonusToolsAssembly { get; internal set; }
}

/// <summary>
/// Shared Execute for every stub; a derived class adds only its name and its attributes.
/// </summary>
public abstract class CommandStubBase : IExternalCommand
{
    /// <summary>
    /// Every outcome except the real command's own result is Failed, with a message explaining why.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Null means startup never published the main assembly, so there is nothing to forward to.
        Assembly? assembly = CommandDispatcher.BonusToolsAssembly;
        if (assembly is null)
        {
            message = "Bonus Tools failed to start up correctly. Please restart Revit; " +
                      "if the problem persists, contact support@vendor.example.";
            return Result.Failed;
        }

        // GetType() is the runtime stub type, so ExtCmd_105_TagAll becomes
        // BonusTools.ExtCmd_105_TagAll; the stub's own namespace plays no part.
        string fullName = $"BonusTools.{GetType().Name}";
        Type? target;
        try
        {
            // throwOnError false turns a missing type into null, which is reported below as a
            // readable message rather than an exception.
            target = assembly.GetType(fullName, throwOnError: false);
            if (target is null)
            {
                message = $"Bonus Tools command '{fullName}' was not found. " +
                          "This usually means the loader and main add-in versions do not match.";
                return Result.Failed;
            }

            // Needs a public parameterless constructor. A missing one lands in the catch below,
            // and so does a constructor that throws, its exception wrapped in
            // TargetInvocationException.
            object? instance = Activator.CreateInstance(target);
            // A type that exists but is not an IExternalCommand is refused rather than cast.
            if (instance is not IExternalCommand real)
            {
                message = $"Bonus Tools command '{fullName}' does not implement IExternalCommand.";
                return Result.Failed;
            }

            // message is passed by ref, so text set by the real command reaches Revit; exceptions
            // that command throws are caught below as well.
            return real.Execute(commandData, ref message, elements);
        }
        catch (Exception ex)
        {
            // Unwrap TargetInvocationException so the real cause is what the
            // support team sees, not "Exception has been thrown by the target
            // of an invocation."
            Exception cause = ex is TargetInvocationException tie && tie.InnerException is not null
                ? tie.InnerException
                : ex;
            // Only the cause's message is shown, not its type or stack trace.
            message = $"Bonus Tools failed to start '{fullName}': {cause.Message}";
            return Result.Failed;
        }
    }
}

/// <summary>
/// All stubs carry Manual transaction and regeneration, so the forwarded command can open its own
/// transactions; it runs under the attributes of the stub that Revit invoked.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_05_About : CommandStubBase { }

/// <summary>
/// Each stub's class name must equal a class in the main assembly's BonusTools namespace, because
/// that name alone selects the forwarded command; renaming a stub makes it fail with the not-found
/// message.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_07_Settings : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_08_FamilyTracking : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_09_Level3dViews : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_10_Workset3dViews : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_100_ScheduleUsage : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_101_SelectTitleBlocks : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_102_RevisionClouds : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_103_WallDirection : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_104_ReplaceLineStyles : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_105_TagAll : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_106_ScheduleBrowser : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_107_NextNumber : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_108_AddProjectSharedParameters : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_109_TopoToFollowTopo : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_11_3dElement : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_110_LegendUsage : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_111_SharedParameterUsage : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_112_DockableDialog : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_113_DockableElementDialog : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_114_FillPatterns : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_115_SearchTools : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_116_LineStyles : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_117_3dSelectionBox : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_118_DesignOptionList : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_119_AreasToRooms : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_12_ChangeText : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_120_DynamicWarnings : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_121_DocumentMarcos : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_122_ElementUsage : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_123_SubCategoryMap : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_124_UpdateKeyPlan : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_125_AutoViewRenamer : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_126_FamilyInfo : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_127_StyleOutput : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_128_FilterUsage : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_129_Relationships : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_13_Dimensions : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_130_ReviewWarnings : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_131_RepathRevitLocally : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_132_ReloadFromLinks : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_133_ExportLinks : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_134_RemoveOtherSubCategories : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_135_PrintAndExport : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_136_ExportRevitServerModels : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_137_KeynoteBrowser : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_139_PinnedElements : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_14_CreateFloor : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_140_ListElementsInViews : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_141_ConstrainedElements : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_142_PriraViaAudit : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_143_ConvertDWGs : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_144_MaterialUsageReassignment : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_145_LayerProperties : CommandStubBase { }

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExtCmd_146_KeynoteUsage : CommandStubBase { }

public class Availability : IExternalCommandAvailability
{
    /// <summary>
    /// Ignores the application and the selected categories and returns true, so commands using this
    /// class are available in every context Revit asks about.
    /// </summary>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => true;
}

public class LoaderApp : IExternalApplication
{
    /// <summary>
    /// Static, so the double-start guard covers every LoaderApp instance in the process, while
    /// _inner and _loadContext belong to the instance that started.
    /// </summary>
    private static bool _started;
    /// <summary>
    /// Stays null unless the main assembly's ExtApp was created; in that case OnShutdown has
    /// nothing to forward and returns Succeeded.
    /// </summary>
    private IExternalApplication? _inner;
    private BonusToolsLoadContext? _loadContext;

    public Result OnStartup(UIControlledApplication application)
    {
        // Loader folder: it holds the log file and is the second place the resolver probes.
        string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
        if (_started)
        {
            Log(dir, "LoaderApp.OnStartup called twice in one process — ignoring the second call");
            return Result.Succeeded;
        }
        // Set before the try, so even a failed start stops a later call from loading again and
        // registering a second resolver.
        _started = true;

        // Loader lives at the root; the MAIN assembly folder for the running
        // .NET version is directly under it, with the loader's own folder as
        // the fallback when that subfolder does not exist.
        string tfm = Environment.Version.Major >= 10 ? "net10" : "net8";
        // Example: on .NET 8 or 9 the major version is below 10, giving dir/net8; on .NET 10 it
        // gives dir/net10.
        string mainFolder = System.IO.Path.Combine(dir, tfm);
        // When that subfolder is missing, the main assembly, the update files and the dependencies
        // all come from dir.
        string baseDir = System.IO.Directory.Exists(mainFolder) ? mainFolder : dir;

        // Any failure from the update, loading, type lookup or the inner OnStartup is logged and
        // returned as Failed. An exception after CommandDispatcher is set leaves the assembly
        // published.
        try
        {
            // Apply a staged auto-update before loading. Cannot overwrite DLLs
            // while Revit holds them open — this is the one point in the session
            // where the file system is guaranteed unlocked for our assemblies.
            UpdateApplicator.ApplyIfStaged(baseDir);

            Log(dir, $"BonusToolsLoader v{Assembly.GetExecutingAssembly().GetName().Version} | .NET {Environment.Version} -> loading BonusTools.dll from {baseDir}");

            // Register a resolver for the BonusTools folder so its dependencies
            // are found there first, then in the loader's own folder.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                // Probes by simple name, first in baseDir and then in dir, skipping the second
                // probe when both are the same folder; the handler stays registered for the
                // session.
                var fromFeature = ResolveFromDir(baseDir, e.Name);
                return fromFeature ?? (baseDir != dir ? ResolveFromDir(dir, e.Name) : null);
            };

            string mainPath = System.IO.Path.Combine(baseDir, "BonusTools.dll");
            // Selected Syncfusion assemblies are isolated in their own context;
            // everything else stays in the default context.
            _loadContext = new BonusToolsLoadContext(mainPath);
            // Loading into the custom context sends the main assembly's references through
            // BonusToolsLoadContext.Load first.
            var bonusTools = _loadContext.LoadFromAssemblyPath(mainPath);
            // Published before the inner startup runs, so the stubs can forward as soon as Revit
            // invokes them.
            CommandDispatcher.BonusToolsAssembly = bonusTools;

            // If the type is missing, GetType returns null and CreateInstance throws, which ends
            // in the catch below with Failed.
            var extAppType = bonusTools.GetType("BonusTools.ExtApp")!;
            _inner = (IExternalApplication)Activator.CreateInstance(extAppType)!;
            // The inner application's result becomes the loader's own startup result.
            return _inner.OnStartup(application);
        }
        catch (Exception ex)
        {
            Log(dir, $"OnStartup failed: {ex}");
            return Result.Failed;
        }
    }

    private static Assembly? ResolveFromDir(string dir, string assemblyName)
    {
        try
        {
            string name = new AssemblyName(assemblyName).Name!;
            string path = System.IO.Path.Combine(dir, name + ".dll");
            // Any parse or load error yields null, so the caller can try the next folder or let
            // resolution fail in the usual way.
            return System.IO.File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Forwards to the inner application only if startup created one.
    /// </summary>
    public Result OnShutdown(UIControlledApplication application)
    {
        string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
        // Exceptions from the inner shutdown are logged and turned into Failed.
        try { return _inner?.OnShutdown(application) ?? Result.Succeeded; }
        catch (Exception ex) { Log(dir, $"OnShutdown failed: {ex}"); return Result.Failed; }
    }

    /// <summary>
    /// Appends one line with a round-trip UTC timestamp to BonusToolsLoader.log in the given
    /// folder; write errors are swallowed.
    /// </summary>
    private static void Log(string dir, string message)
    {
        try
        {
            System.IO.File.AppendAllText(System.IO.Path.Combine(dir, "BonusToolsLoader.log"),
                $"{DateTime.UtcNow:O} {message}\r\n");
        }
        catch { /* never let logging break startup */ }
    }
}
