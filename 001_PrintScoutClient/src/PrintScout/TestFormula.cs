using System.Collections.Generic;
using PrintScoutClient;

namespace PrintScout
{

    public class TestFormula
    {
        /// <summary>
        /// Builds sample formula objects, then processes a formula whose variable name and value
        /// carry spaces.
        /// </summary>
        internal void Do()
        {
            FormulaProcessor data = new FormulaProcessor();
            QueryResult r = new QueryResult(Guardian.Shared.Database.Get());
            FormulaQuery dd = new FormulaQuery(Guardian.Shared.Database.Get());
            List<FormulaQuery> ll = new List<FormulaQuery>();
            ExpressionCalculator j = new ExpressionCalculator();

            ll.Add(dd);
            dd.Id = 1;
            dd.IdQuery = 1;
            dd.IdTemplate = 1;
            dd.MarkedForDeletion = false;
            dd.Question = "[Cont. Cor] + 300";
            dd.Suffix = "C";
            dd.FillZero = true;
            dd.DecimalPlaces = 2;
            dd.DataTypeName = "Count";
            dd.Formula = "[Cont. Cor] + 300";
            List<QueryResult> rs = new List<QueryResult>();

            List<FormulaProcessor.Variable> c = new List<FormulaProcessor.Variable>();
            c.Add(new FormulaProcessor.Variable("Count. Cor", " 5.6 "));

            // The variable value " 5.6 " has padding spaces and the formula a trailing space, to
            // exercise their handling.
            data.Process("[Count. Cor] + 8.2 ", c, null, 3, true);
        }
    }
}
