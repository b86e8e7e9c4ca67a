using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BonusTools {
    /// <summary>
    /// Started by BonusToolsLoader.LoaderApp once BonusTools.dll is loaded. Buttons bind to the
    /// loader's stub classes, which forward to the commands of the same name here.
    /// </summary>
    public class ExtApp : IExternalApplication {

        private const string LoaderAssemblyName = "BonusToolsLoader";

        public Result OnStartup(UIControlledApplication application) {
            string loaderPath = AppDomain.CurrentDomain.GetAssemblies()
                .First(a => a.GetName().Name == LoaderAssemblyName).Location;

            RibbonPanel panel = application.CreateRibbonPanel("Bonus Tools");
            panel.AddItem(new PushButtonData("ExtCmd_05_About", "About", loaderPath, LoaderAssemblyName + ".ExtCmd_05_About") {
                AvailabilityClassName = LoaderAssemblyName + ".Availability"
            });
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application) {
            return Result.Succeeded;
        }
    }
}
