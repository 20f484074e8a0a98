/*
 * Two flat models: an export log row that always carries a parent item id while its child,
 * relation, service, property and application ids may be null, and an employee record with an int
 * Id, names and email text.
 */
using System;
namespace TestSyncLibrary.Repository.Models;

public class ApplicationExportLog : Entity
{
    public int? ItemIdChild { get; set; }
    public int ItemIdParent { get; set; }
    public int? RelationId { get; set; }
    public string ResponseData { get; set; }
    public int? ItemIdService { get; set; }
    public int? MetaitemPropertyId { get; set; }
    public string ResponseData2 { get; set; }
    public int? MadeFromImport { get; set; }
    public string Status { get; set; }
    public string PropertyJSON { get; set; }
    public int? ApplicationId { get; set; }
}

public class Employees : EntityBase<int>
{
    public string First_Name { get; set; }
    public string Last_Name { get; set; }
    public string Email { get; set; }

}
