namespace Oblatix.CyveTor.Server.SharedReports;

/// <summary>
/// A report shared by a link.
/// </summary>
public record SharedReport(int Id, string Hash, string Name, string[] TagCombinations, int BillableFilterType);
