/*
 * Joins the predicates of an IPredicateGroup with either And or Or.
 */
namespace TestSyncLibrary.DapperExtensions
{
    public enum GroupOperator
    {
        And, Or
    }
}
