/*
 * Names three statement clauses: ORDER BY, SELECT and WHERE.
 */
namespace Silverlight.SqlStatementEvaluator
{
    internal enum SqlStatementPartEnum
    {
        OrderBy,
        Select,
        Where
    }
}
