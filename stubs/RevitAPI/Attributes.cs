// Stand-in for the Revit API: Revit cannot run here, so this holds only what the add-in calls.

namespace Autodesk.Revit.Attributes;

public enum TransactionMode { Manual, ReadOnly }

public enum RegenerationOption { Manual }

[AttributeUsage(AttributeTargets.Class)]
public class TransactionAttribute : Attribute
{
    public TransactionAttribute(TransactionMode mode) { }
}

[AttributeUsage(AttributeTargets.Class)]
public class RegenerationAttribute : Attribute
{
    public RegenerationAttribute(RegenerationOption option) { }
}
