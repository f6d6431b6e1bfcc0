/*
 * Runs one fixed formula through FormulaProcessor. It supplies a single variable named "Count.
 * Cor" with the text value " 5.6 ", then processes "[Count. Cor] + 8.2 " with null, 3 and true as
 * the remaining arguments. The other objects built along the way are not passed to that call.
 */
using System.Collections.Generic;
using PrintScoutClient;

namespace PrintScout
{

    public class TestFormula
    {
        internal void Do()
        {
            FormulaProcessor processor = new FormulaProcessor();
            QueryResult r = new QueryResult(Guardian.Shared.Database.Get());
            FormulaQuery formulaQuery = new FormulaQuery(Guardian.Shared.Database.Get());
            List<FormulaQuery> formulaQueries = new List<FormulaQuery>();
            ExpressionCalculator j = new ExpressionCalculator();

            formulaQueries.Add(formulaQuery);
            formulaQuery.Id = 1;
            formulaQuery.IdQuery = 1;
            formulaQuery.IdTemplate = 1;
            formulaQuery.MarkedForDeletion = false;
            formulaQuery.Question = "[Cont. Cor] + 300";
            formulaQuery.Suffix = "C";
            formulaQuery.FillZero = true;
            formulaQuery.DecimalPlaces = 2;
            formulaQuery.DataTypeName = "Count";
            formulaQuery.Formula = "[Cont. Cor] + 300";
            List<QueryResult> rs = new List<QueryResult>();

            List<FormulaProcessor.Variable> variables = new List<FormulaProcessor.Variable>();
            // The bracketed name in the processed formula matches this variable name exactly,
            // period and space included. The value is given as text with surrounding spaces.
            variables.Add(new FormulaProcessor.Variable("Count. Cor", " 5.6 "));

            processor.Process("[Count. Cor] + 8.2 ", variables, null, 3, true);
        }
    }
}
