/*
 * Repository for EnterpriseBusinessQuestion rows keyed by int; it defines no queries and only
 * hands the database to AbstractRepository.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class EnterpriseBusinessQuestionRepository : AbstractRepository<EnterpriseBusinessQuestion, int>
    {
        public EnterpriseBusinessQuestionRepository(IGenericDatabase db)
            : base(db)
        {
        }
    }
}
