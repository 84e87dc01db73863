/*
 * Names four properties: field name, comparison, parameter index and sort direction.
 */
namespace Silverlight.SqlStatementEvaluator
{
    internal enum CurrentPropertyEnum
    {
        FieldName,
        Comparison,
        ParameterIndex,
        SortDirection
    }
}
