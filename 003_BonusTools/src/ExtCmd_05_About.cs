using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BonusTools {
    /// <summary>
    /// Reached through the loader's stub of the same name; shows the version of the BonusTools.dll
    /// that is loaded, so an applied update can be seen.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_05_About : IExternalCommand {

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            TaskDialog.Show("About Bonus Tools", "Bonus Tools version " + typeof(ExtCmd_05_About).Assembly.GetName().Version);
            return Result.Succeeded;
        }
    }
}
