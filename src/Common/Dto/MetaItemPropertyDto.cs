/*
 * Describes a property defined on a meta item, plus two small pairs: an id-and-name object item
 * used for defaults and values, and a key-value entry.
 */
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public int Sequence { get; set; }
    public int? ValueMetaItemId { get; set; }
    public int? ValueMetaItemPerspectiveId { get; set; }
    /// <summary>
    /// Nullable here but non-nullable on the relation property DTOs, so copying into those needs a
    /// value when this is null.
    /// </summary>
    public int? ValueMetaItemEnterpriseId { get; set; }
    public string ValueType { get; set; }
    public int MetaItemId { get; set; }
    public bool IsMandatory { get; set; }
    public IList<StatusDto> Status { get; set; }
    public string DefaultWordValue { get; set; }
    /// <summary>
    /// Defaults come as a list of object items and as DefaultObjectItemIds text; nothing here keeps
    /// the two in step.
    /// </summary>
    public IList<ObjectItemDto> DefaultObjectItems { get; set; }
    public string DefaultObjectItemIds { get; set; }
    public bool IsPropertyInUse { get; set; }

    public int? CategoryMetaItemId { get; set; }
    public int? CategoryId { get; set; }
    public string CategoryName { get; set; }

    public int ExportId { get; set; }
    public int CategorySequence { get; set; }
}

public class ObjectItemDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class MetaItemPropertyTypeDto
{
    public string DataKey { get; set; }
    public string DataValue { get; set; }
}
