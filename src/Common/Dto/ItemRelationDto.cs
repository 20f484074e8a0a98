/*
 * Describes a directed relation between two items, with each end's item and meta item ids and
 * names, a primary flag, domain relationship text and status.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemRelationDto
{
    public int Id { get; set; }
    public int FromItemId { get; set; }
    public int FromMetaItemId { get; set; }
    public string FromItemName { get; set; }
    public string FromMetaItemName { get; set; }
    public int ToItemId { get; set; }
    public int ToMetaItemId { get; set; }
    public string ToItemName { get; set; }
    public string ToMetaItemName { get; set; }
    public bool IsPrimary { get; set; }
    public string DomainRelationship { get; set; }
    public IList<StatusDto> Status { get; set; }
    #region "ForExcel"
    /// <summary>
    /// Label and ItemProperties sit in the Excel region and stay null unless set.
    /// </summary>
    public string Label { get; set; }
    public List<ItemPropertyDto> ItemProperties { get; set; }
    #endregion

    public bool IsChecked { get; set; }
    public string LabelEnglish { get; set; }
    public bool IsValidated { get; set; }
}
