/*
 * Models trees of item-to-service relations and their column previews; each node holds a Children
 * list of its own type, started empty by the constructor. DisplayName is computed on each read
 * from the name fields and is never stored.
 */
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemServiceRelationDto
{
    public ItemServiceRelationDto()
    {
        Children = new List<ItemServiceRelationDto>();
    }
    public int Id { get; set; }
    public int ItemId { get; set; }
    public string ItemName { get; set; }
    public int ServiceId { get; set; }
    public string ServiceName { get; set; }
    /// <summary>
    /// With ItemName A, ServiceName S and oldValidatedName B: modified gives "A (S) - B",
    /// unmodified gives "A (B) (S)"; an empty or null part drops out with its brackets or dash, and
    /// a null ItemName adds nothing.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (IsModified)
            {
                return this.ItemName + (string.IsNullOrEmpty(this.ServiceName) ? string.Empty : " (" + this.ServiceName + ")") + (string.IsNullOrEmpty(this.oldValidatedName) ? string.Empty : " - " + this.oldValidatedName);
            }
            else
            {
                return this.ItemName + (string.IsNullOrEmpty(this.oldValidatedName) ? string.Empty : " (" + this.oldValidatedName + ")") + (string.IsNullOrEmpty(this.ServiceName) ? string.Empty : " (" + this.ServiceName + ")");
            }
        }
    }
    public List<ItemServiceRelationDto> Children { get; set; }
    public bool IsValidated { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsModified { get; set; }
    public string oldValidatedName { get; set; }
    public int? ApplicationId { get; set; }

}

public class ISRColumnPreviewDto
{
    public ISRColumnPreviewDto()
    {
        Children = new List<ISRColumnPreviewDto>();
    }
    public int Id { get; set; }
    public int ItemId { get; set; }
    public string ItemName { get; set; }
    public int ServiceId { get; set; }
    public string ServiceName { get; set; }
    public string DisplayName
    {
        get
        {
            // ItemName A with ServiceName S gives "A (S)"; with no service name, just "A".
            return this.ItemName + (string.IsNullOrEmpty(this.ServiceName) ? string.Empty : " (" + this.ServiceName + ")");
        }
    }
    public List<ISRColumnPreviewDto> Children { get; set; }
    public bool IsHidden { get; set; }
    public bool IsInherited { get; set; }
    public bool IsCategory { get; set; }
    public bool IsColumn { get; set; }
    public bool IsCustom { get; set; }
    public int Sequence { get; set; }

}
