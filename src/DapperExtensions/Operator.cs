/*
 * Lists the comparison operators and declares the compare-predicate interfaces. Each compare
 * predicate carries an Operator and a Not flag; a field predicate compares its property with a
 * Value, and a property predicate compares it with PropertyName2.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions
{
    public enum Operator
    {
        Eq,
        Gt,
        Ge,
        Lt,
        Le,
        Like
    }

    public interface IBasePredicate : IPredicate
    {
        string PropertyName { get; set; }
    }

    /// <summary>
    /// Marker interface.
    /// </summary>
    public interface IComparePredicate : IBasePredicate
    {
        Operator Operator { get; set; }
        bool Not { get; set; }
    }

    public interface IPropertyPredicate : IComparePredicate
    {
        string PropertyName2 { get; set; }
    }

    public interface IFieldPredicate : IComparePredicate
    {
        object Value { get; set; }
    }

}
