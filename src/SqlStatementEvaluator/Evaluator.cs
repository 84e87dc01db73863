/*
 * Keeps the rows of a DataView's source table that satisfy a WHERE text: the text is split into
 * parts, built once into an expression tree, and each table row marked as a child row is tested,
 * matches being appended to the view's Rows in table order.
 */
using System.Collections.ObjectModel;

namespace Silverlight.SqlStatementEvaluator
{
    internal static class Evaluator
    {
        static bool Evaluate(DataRow dataRow, ExpressionTree expressionTree)
        {
            return expressionTree.Evaluate(dataRow);
        }

        public static void Where(DataView dataView, string whereClosure, params object[] parameters)
        {
            StringAnalizer stringAnalizer = new StringAnalizer(whereClosure, SqlStatementPartEnum.Where, parameters);
            Collection<StringPart> stringParts = stringAnalizer.Analize();
            int index = 0;
            ExpressionTreeBuilder expressionTreeBuilder = new ExpressionTreeBuilder(stringParts, false);
            // The tree is built from the first part onward, so index starts at zero.
            ExpressionTree expressionTree = expressionTreeBuilder.BuildExpressionTree(ref index);
            
            for (int i = 0; i < dataView.Table.Rows.Count; i++)
            {
                if (dataView.Table.Rows[i].IsChildRow)
                {
                    if (Evaluate(dataView.Table.Rows[i], expressionTree))
                    {
                        dataView.Rows.Add(dataView.Table.Rows[i]);
                    }
                }
            }
        }


    }
}
