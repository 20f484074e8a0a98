/*
 * Reads the results of a GetMultiple call one type at a time.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IMultipleResultReader
    {
        IEnumerable<T> Read<T>();
    }
}
