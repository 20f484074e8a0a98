/*
 * Describes a relation from one meta item to another, with each end's perspective and enterprise
 * names, a primary flag, domain relationship text, status and a synchronization flag.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemRelationDto
{
    public int Id { get; set; }
    public int FromMetaItemId { get; set; }
    public string FromMetaItemName { get; set; }
    public string FromPerspectiveName { get; set; }
    public string FromEnterpriseName { get; set; }
    public int ToMetaItemId { get; set; }
    /// <summary>
    /// Ids are carried for the target's perspective and enterprise, but on the source side only for
    /// the perspective; FromEnterpriseName has no id beside it.
    /// </summary>
    public int ToPerspectiveId { get; set; }
    public int FromPerspectiveId { get; set; }
    public int ToEnterpriseId { get; set; }
    public string ToMetaItemName { get; set; }

    public string ToPerspectiveName { get; set; }
    public string ToEnterpriseName { get; set; }
    public bool IsPrimary { get; set; }
    public string DomainRelationship { get; set; }
    public IList<StatusDto> Status { get; set; }

    public bool IsSynchronizationRelation { get; set; }
}
