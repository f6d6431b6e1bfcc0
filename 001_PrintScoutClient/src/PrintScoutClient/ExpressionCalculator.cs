/*
 * Evaluates arithmetic text by recursive descent. Calculate resets the shared expression and
 * position fields. ParseSum handles + and -, ParseProduct handles * and /, and ParseFactor handles
 * signs, parentheses and unsigned decimal literals. Each level calls the next one down for its
 * operands, which gives * and / priority and makes operators of the same level group to the left.
 * Because the state lives in fields, one instance evaluates one expression at a time.
 */
using System;
using System.Globalization;

namespace PrintScoutClient
{
    /// <summary>
    /// Calcula expressões aritméticas com números decimais (ponto como separador), + - * /,
    /// sinal e parênteses, com a precedência usual.
    /// </summary>
    public class ExpressionCalculator
    {
        private string expression;
        /// <summary>
        /// Index of the next unread character. Only Peek, SkipSpaces and the parse methods move it.
        /// </summary>
        private int position;

        /// <summary>
        /// Calcula a expressão. Ex.: "(5.6) + 8.2 * 2" dá 22.0.
        /// </summary>
        public decimal Calculate(string expression)
        {
            this.expression = expression;
            this.position = 0;
            decimal result = ParseSum();
            SkipSpaces();
            // Rejects leftover text. Example: for "2 3", ParseSum stops at '3' because it is not
            // an operator, position 2 is less than length 3, and Invalid throws.
            if (position < expression.Length)
            {
                throw Invalid();
            }
            return result;
        }

        private decimal ParseSum()
        {
            decimal result = ParseProduct();
            while (true)
            {
                char op = Peek();
                if (op != '+' && op != '-')
                {
                    return result;
                }
                position++;
                decimal right = ParseProduct();
                // Left to right: "10 - 4 - 3" gives 6, then 3.
                result = op == '+' ? result + right : result - right;
            }
        }

        private decimal ParseProduct()
        {
            decimal result = ParseFactor();
            while (true)
            {
                char op = Peek();
                if (op != '*' && op != '/')
                {
                    return result;
                }
                position++;
                decimal right = ParseFactor();
                // The zero check runs before dividing, so the error message can include the whole
                // expression.
                if (op == '/' && right == 0)
                {
                    throw new DivideByZeroException(string.Format("Divisão por zero na expressão: {0}", expression));
                }
                result = op == '*' ? result * right : result / right;
            }
        }

        private decimal ParseFactor()
        {
            char c = Peek();
            // Signs recurse, so "--2" gives 2, and in "-2*3" the sign binds to 2 alone, giving
            // (-2)*3.
            if (c == '-' || c == '+')
            {
                position++;
                decimal f = ParseFactor();
                return c == '-' ? -f : f;
            }
            if (c == '(')
            {
                position++;
                decimal r = ParseSum();
                // For "(1+2", Peek returns '\0' at the end of the text, so the missing ')' raises
                // Invalid.
                if (Peek() != ')')
                {
                    throw Invalid();
                }
                position++;
                return r;
            }
            int start = position;
            // Digits and dots are taken greedily, so "1.2.3" is read as one token and rejected by
            // TryParse. An empty token, as in "*5", fails there too.
            while (position < expression.Length && (char.IsDigit(expression[position]) || expression[position] == '.'))
            {
                position++;
            }
            decimal number;
            if (!decimal.TryParse(expression.Substring(start, position - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                // Resets position so the error points at the start of the bad token.
                position = start;
                throw Invalid();
            }
            return number;
        }

        /// <summary>
        /// Próximo caractere depois dos espaços ('\0' at the end).
        /// </summary>
        private char Peek()
        {
            SkipSpaces();
            // '\0' is neither an operator nor a digit, so every caller stops at the end of the
            // text.
            return position < expression.Length ? expression[position] : '\0';
        }

        private void SkipSpaces()
        {
            while (position < expression.Length && char.IsWhiteSpace(expression[position]))
            {
                position++;
            }
        }

        private Exception Invalid()
        {
            // position is zero-based, so adding 1 reports a one-based column.
            return new Exception(string.Format("Expressão inválida na posição {0}: {1}", position + 1, expression));
        }
    }
}
