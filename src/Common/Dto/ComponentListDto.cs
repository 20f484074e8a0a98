namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A component list entry, as listed by ComponentListResponse.
/// </summary>
public class ComponentListDto
{
}
