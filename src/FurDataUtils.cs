/*
 * Builds FurData key/value sets that describe SQL Server databases and comparisons for telemetry.
 * Each database's properties come from DatabaseFurFacts, with an added "engine-name" entry. For a
 * comparison, the source and target sets are prefixed and then combined with counts of each
 * difference type.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriLio.GarvoRia.Telemetry;
using Database = ZalriLio.SQLCompare.Engine.Database;
using DifferenceType = ZalriLio.Shared.ComparisonInterfaces.DifferenceType;
using DatabaseFurFacts = ZalriLio.SQLCompare.Engine.Facts.DatabaseFurFacts;

namespace ZalriLio.GarvoRia.SqlCompareEngine;

public static class FurDataUtils
{
    public static FurData GetFurDataForDatabase(Database database)
    {
        var additionalData =
                DatabaseFurFacts
                    .GetPropertiesForDatabase(database, "live")
                    .ToDictionary(x => x.Key, x => x.Value)
            ;

        // Dictionary.Add throws if the facts already hold an "engine-name" key, so this entry must
        // not duplicate one of theirs.
        additionalData.Add("engine-name", "sqlserver");

        return new FurData(additionalData);
    }

    public static FurData GetFurDataForComparison(Database sourceDb, Database targetDb,
        IEnumerable<SQLCompare.Engine.Difference> differences)
    {
        // Both databases produce the same keys, so the "source" and "target" prefixes keep the two
        // sets apart once they are combined.
        var fdSource = FurSupport.ApplyPrefixToFurData("source", FurDataUtils.GetFurDataForDatabase(sourceDb));
        var fdTarget = FurSupport.ApplyPrefixToFurData("target", FurDataUtils.GetFurDataForDatabase(targetDb));
        // The differences sequence is enumerated four times, once per count. For example, three
        // OnlyIn1 and two Equal entries give only-in-source-count "3", equal-count "2", and "0"
        // for the other two counts.
        var fdGeneral = new FurData(new Dictionary<string, string>
        {
            ["only-in-source-count"] = differences.Count(x => x.Type == DifferenceType.OnlyIn1).ToString(),
            ["only-in-target-count"] = differences.Count(x => x.Type == DifferenceType.OnlyIn2).ToString(),
            ["different-count"] = differences.Count(x => x.Type == DifferenceType.Different).ToString(),
            ["equal-count"] = differences.Count(x => x.Type == DifferenceType.Equal).ToString(),
        });
        return FurSupport.CombineFurData(fdSource, fdTarget, fdGeneral);
    }
}
