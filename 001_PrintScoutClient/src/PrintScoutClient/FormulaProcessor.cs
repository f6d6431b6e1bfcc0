using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PrintScoutClient
{
    /// <summary>
    /// Calcula fórmulas de consultas: cada [Tipo de dado] da fórmula é trocado pela resposta da
    /// variável de mesmo nome e a expressão resultante é calculada.
    /// </summary>
    public class FormulaProcessor
    {
        /// <summary>
        /// Resposta de uma consulta, pelo nome do seu tipo de dado.
        /// </summary>
        public class Variable
        {
            public string Name { get; private set; }
            public string Value { get; private set; }

            public Variable(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }
        }

        ExpressionCalculator calculator = new ExpressionCalculator();

        /// <summary>
        /// Calcula a fórmula. Ex.: "[Count. Cor] + 8.2" com "Count. Cor" = " 5.6 ", 3 casas e
        /// fillZero dá "13.800"; sem fillZero, "13.8". O sufixo vai no fim.
        /// </summary>
        /// <param name="formula">Fórmula, com variáveis entre colchetes.</param>
        /// <param name="variables">Variáveis; com nomes repetidos vale a primeira.</param>
        /// <param name="suffix">Texto posto após o número (null: nenhum).</param>
        /// <param name="decimalPlaces">Casas decimais do resultado.</param>
        /// <param name="fillZero">Completa as casas decimais com zeros?</param>
        public string Process(string formula, List<Variable> variables, string suffix, int decimalPlaces, bool fillZero)
        {
            StringBuilder expression = new StringBuilder();
            int i = 0;
            while (i < formula.Length)
            {
                if (formula[i] != '[')
                {
                    expression.Append(formula[i++]);
                    continue;
                }
                int end = formula.IndexOf(']', i);
                if (end < 0)
                {
                    throw new Exception(string.Format("Fórmula inválida, falta ']': {0}", formula));
                }
                string name = formula.Substring(i + 1, end - i - 1).Trim();
                Variable variable = variables.Find(delegate(Variable v) { return v.Name != null && v.Name.Trim() == name; });
                if (variable == null)
                {
                    throw new Exception(string.Format("Variável não encontrada: [{0}]", name));
                }
                decimal value;
                if (!decimal.TryParse(variable.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    throw new Exception(string.Format("Valor não numérico em [{0}]: {1}", name, variable.Value));
                }
                // Entre parênteses, para que um valor negativo não se junte ao operador anterior.
                expression.Append("(" + value.ToString(CultureInfo.InvariantCulture) + ")");
                i = end + 1;
            }

            decimal result = calculator.Calculate(expression.ToString());
            string format = "0";
            if (decimalPlaces > 0)
            {
                format += "." + new string(fillZero ? '0' : '#', decimalPlaces);
            }
            return result.ToString(format, CultureInfo.InvariantCulture) + suffix;
        }
    }
}
