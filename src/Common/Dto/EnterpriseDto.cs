namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// Enterprise, the top of the enterprise frame; its presentation data is that of every
/// enterprise-frame object.
/// </summary>
public class EnterpriseDto : GeaObjectDto
{
}

/// <summary>
/// Business question asked within an enterprise or perspective.
/// </summary>
public class BusinessQuestionDto : GeaObjectDto
{
}

/// <summary>
/// An enterprise with the perspectives it hosts.
/// </summary>
public class EnterprisePerspectiveDto
{
    public int EnterpriseId { get; set; }
    public string EnterpriseName { get; set; }
    public List<PerspectiveDto> Perspectives { get; set; }
}

/// <summary>
/// A diagram kept for an enterprise, as listed by EnterpriseDiagramResponse.
/// </summary>
public class EnterpriseDiagramDto
{
}
