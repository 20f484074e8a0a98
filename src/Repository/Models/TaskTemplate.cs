/*
 * Ties a task, a template and a relation by id, and stores the template data as text.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class TaskTemplate : Entity 
    {
        public int TaskId { get; set; }

        public int TemplateId { get; set; }

        public int RelationId { get; set; }

        public string TemplateData { get; set; }
    }
}
