/*
 * Describes a property defined on a meta item relation, keyed by MetaItemRelationId, with names,
 * order, value type, mandatory flag, defaults, category data and status.
 */
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemRelationPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public int Sequence { get; set; }
    public int? ValueMetaItemId { get; set; }
    /// <summary>
    /// Non-nullable, unlike the same field on MetaItemPropertyDto.
    /// </summary>
    public int ValueMetaItemEnterpriseId { get; set; }
    public int? ValueMetaItemPerspectiveId { get; set; }
    public string ValueType { get; set; }
    public int MetaItemRelationId { get; set; }
    public bool IsMandatory { get; set; }
    public IList<StatusDto> Status { get; set; }
    public string DefaultWordValue { get; set; }
    /// <summary>
    /// DefaultObjectItems and DefaultObjectItemIds both hold defaults; neither is derived from the
    /// other here.
    /// </summary>
    public IList<ObjectItemDto> DefaultObjectItems { get; set; }
    public bool IsPropertyInUse { get; set; }
    public string DefaultObjectItemIds { get; set; }

    public int? CategoryMetaItemId { get; set; }
    public int? CategoryId { get; set; }
    public string CategoryName { get; set; }
    public int CategorySequence { get; set; }
}
