/*
 * Key kinds that a mapped property reports through IPropertyMap.KeyType, including NotAKey.
 */
using System;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions.Enums
{
    public enum KeyType
    {
        NotAKey,
        Identity,
        Guid,
        Assigned
    }       
}
