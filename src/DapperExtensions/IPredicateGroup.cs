/*
 * Combines a list of predicates under one GroupOperator; being an IPredicate itself, a group can
 * nest inside another group.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions
{
    public interface IPredicateGroup : IPredicate
    {
        GroupOperator Operator { get; set; }
        IList<IPredicate> Predicates { get; set; }
    }

}
