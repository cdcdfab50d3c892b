/*
 * Flat copy of a SharedReport's id, hash, name, tag combinations and billable filter type, made by
 * Create. The tag array is assigned by reference, so both objects share the same array.
 */
using Oblatix.CyveTor.Server.SharedReports;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class SharedReportResource
{
    public int Id { get; set; }
    public string Hash { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string[] TagCombinations { get; set; } = null!;
    public int BillableFilterType { get; set; }

    public static SharedReportResource Create(SharedReport sharedReport)
    {
        return new SharedReportResource
        {
            Id = sharedReport.Id,
            Hash = sharedReport.Hash,
            Name = sharedReport.Name,
            TagCombinations = sharedReport.TagCombinations,
            BillableFilterType = sharedReport.BillableFilterType
        };
    }
}
