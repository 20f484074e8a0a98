namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A property of an enterprise-frame object (enterprise, perspective, ...): its name, type and
/// default value words, the object it belongs to and, as SignificantName, the object's kind.
/// </summary>
public class GeaObjectPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public string Value { get; set; }
    public int GeaObjectId { get; set; }
    public string SignificantName { get; set; }
    public int Sequence { get; set; }
    public IList<StatusDto> Status { get; set; }
}

/// <summary>
/// Links an enterprise-frame object property to a word that is used for the purpose given.
/// </summary>
public class GeaObjectPropertyWordDto
{
    public int Id { get; set; }
    public int GeaObjectPropertyId { get; set; }
    public int WordId { get; set; }
    public string WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
