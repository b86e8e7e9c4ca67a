// Stand-in for the Revit API: Revit cannot run here, so this holds only what the add-in calls.

namespace Autodesk.Revit.DB;

public enum Result { Succeeded, Failed }

public class ElementSet { }

public class CategorySet { }
