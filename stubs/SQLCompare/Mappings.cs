// Stand-in for the comparison engine library's object type names.
namespace ZalriLio.SQLCompare.Engine.Mappings;

public static class ObjectTypeHelper
{
    public static string GetTextForObjectType(ObjectType type, bool plural = false) => type switch
    {
        ObjectType.StoredProcedure => plural ? "Stored procedures" : "Stored procedure",
        _ => plural ? $"{type}s" : type.ToString(),
    };
}
