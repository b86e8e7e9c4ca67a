/*
 * Tests the BonusToolsLoader add-in against the Revit API types in stubs/RevitAPI. One
 * StartedLoader runs OnStartup once for the whole collection. Tests then check the ribbon it built
 * and run stubs with console output captured. They swap CommandDispatcher.BonusToolsAssembly to
 * reach failure paths and restore it in finally, so later tests still see a started loader.
 */
using System.Runtime.Loader;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BonusToolsLoader;

namespace BonusTools.Tests;

/// <summary>The loader keeps static state, so its tests share one start-up and never run in parallel.</summary>
[CollectionDefinition(nameof(LoaderCollection), DisableParallelization = true)]
public class LoaderCollection : ICollectionFixture<StartedLoader> { }

public sealed class StartedLoader
{
    public LoaderApp App { get; } = new();
    public UIControlledApplication Revit { get; } = new();
    public Result StartupResult { get; }

    public StartedLoader() => StartupResult = App.OnStartup(Revit);
}

[Collection(nameof(LoaderCollection))]
public class LoaderAppTests(StartedLoader loader)
{
    /// <summary>
    /// Console.Out is redirected so TaskDialog.Show text can be asserted, and the previous writer
    /// is restored even if Execute throws. The command's message comes back through the ref
    /// parameter.
    /// </summary>
    private static (Result result, string message, string output) Run(IExternalCommand stub)
    {
        var console = new StringWriter();
        TextWriter previous = Console.Out;
        Console.SetOut(console);
        try
        {
            string message = "";
            Result result = stub.Execute(new ExternalCommandData(), ref message, new ElementSet());
            return (result, message, console.ToString());
        }
        finally
        {
            Console.SetOut(previous);
        }
    }

    [Fact]
    public void StartupLoadsBonusToolsInItsContextAndBindsTheAboutButtonToTheStub()
    {
        Assert.Equal(Result.Succeeded, loader.StartupResult);
        // BonusTools must load into its own AssemblyLoadContext named BonusTools.
        Assert.Equal("BonusTools", AssemblyLoadContext.GetLoadContext(CommandDispatcher.BonusToolsAssembly!)!.Name);

        PushButtonData about = Assert.Single(Assert.Single(loader.Revit.GetRibbonPanels()).GetItems());
        Assert.Equal("BonusToolsLoader.ExtCmd_05_About", about.ClassName);
        Assert.Equal("BonusToolsLoader.Availability", about.AvailabilityClassName);
        // The button points at the loader assembly rather than BonusTools.dll, so it binds to the
        // stub that forwards the call.
        Assert.Equal(typeof(LoaderApp).Assembly.Location, about.AssemblyName);
    }

    [Fact]
    public void AboutStubRunsTheBonusToolsCommand()
    {
        var (result, _, output) = Run(new BonusToolsLoader.ExtCmd_05_About());

        Assert.Equal(Result.Succeeded, result);
        Assert.Contains("About Bonus Tools", output);
    }

    [Fact]
    public void EveryStubLetsItsCommandOpenTransactions()
    {
        // Reads the TransactionMode argument of every CommandStubBase subclass's
        // TransactionAttribute; Single fails if a stub lacks that attribute.
        var modes = typeof(CommandStubBase).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(CommandStubBase)))
            .Select(type => type.CustomAttributes.Single(a => a.AttributeType == typeof(TransactionAttribute)).ConstructorArguments[0].Value);

        // Attribute arguments come back as the enum's underlying int, hence the cast.
        Assert.All(modes, mode => Assert.Equal((int)TransactionMode.Manual, mode));
    }

    [Fact]
    public void StubWithoutBonusToolsCommandAnswersNotFound()
    {
        var (result, message, _) = Run(new ExtCmd_89_OpenViews());

        Assert.Equal(Result.Failed, result);
        // The stub's name maps to BonusTools.ExtCmd_89_OpenViews, which the loaded BonusTools.dll
        // does not provide.
        Assert.StartsWith("Bonus Tools command 'BonusTools.ExtCmd_89_OpenViews' was not found.", message);
    }

    [Fact]
    public void StubBeforeAGoodStartupAnswersTheStartupMessage()
    {
        var started = CommandDispatcher.BonusToolsAssembly;
        CommandDispatcher.BonusToolsAssembly = null;
        try
        {
            var (result, message, _) = Run(new BonusToolsLoader.ExtCmd_05_About());

            Assert.Equal(Result.Failed, result);
            Assert.StartsWith("Bonus Tools failed to start up correctly.", message);
        }
        finally
        {
            CommandDispatcher.BonusToolsAssembly = started;
        }
    }

    [Fact]
    public void SecondStartupIsIgnoredAndShutdownSucceeds()
    {
        var bonusTools = CommandDispatcher.BonusToolsAssembly;

        // A second LoaderApp on the same application still succeeds but leaves the loaded assembly
        // and the single panel unchanged.
        Assert.Equal(Result.Succeeded, new LoaderApp().OnStartup(loader.Revit));
        Assert.Same(bonusTools, CommandDispatcher.BonusToolsAssembly);
        Assert.Single(loader.Revit.GetRibbonPanels());
        Assert.Equal(Result.Succeeded, loader.App.OnShutdown(loader.Revit));
    }
}
