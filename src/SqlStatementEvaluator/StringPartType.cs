/*
 * Lists the token kinds of a statement: logical operators, comparisons, LIKE, sort directions and
 * brackets.
 */
namespace Silverlight.SqlStatementEvaluator
{
    internal enum StringPartType
    {
        And,
        Asc,
        Desc,
        Equal,
        Grater,
        GraterOrEqual,
        LeftBracket,
        Less,
        LessOrEqual,
        Like,
        Not,
        Or,
        RightBracket
    }
}
