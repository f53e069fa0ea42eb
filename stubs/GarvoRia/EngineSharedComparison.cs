// Stand-in for the comparison tool's shared comparison helpers.
namespace ZalriLio.GarvoRia.EngineShared.Comparison;

public static class DifferenceIdChooser
{
    /// <summary>
    /// The same object always gets the same id, whichever side it is found on.
    /// </summary>
    public static string GenerateId(string? name1, string? name2, string objectType) => $"{objectType}:{name1 ?? name2}";
}
