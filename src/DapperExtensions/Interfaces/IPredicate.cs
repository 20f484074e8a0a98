/*
 * A predicate returns SQL text from GetSql, given an ISqlGenerator and a parameter dictionary;
 * IBasePredicate also names one property.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IPredicate
    {
        string GetSql(ISqlGenerator sqlGenerator, IDictionary<string, object> parameters);
    }

    public interface IBasePredicate : IPredicate
    {
        string PropertyName { get; set; }
    }
}
