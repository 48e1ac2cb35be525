/*
 * Evaluates arithmetic formulas over named decimal variables. A regex splits the text into number,
 * name and operator tokens, and a recursive-descent parser walks that list through one shared
 * position index. Precedence runs from the ternary at the top, through comparisons, addition and
 * subtraction, multiplication and division, and unary minus, down to numbers, Min/Max/Round calls,
 * parentheses and variables. Each level advances the position past what it consumed and returns
 * the value to its caller, and Evaluate then requires that every token was used.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace HRSystem.Application.Common;

public static class PayrollFormulaEngine
{
    /// <summary>
    /// Safely evaluates a dynamic string math expression with named variables.
    /// Supports functions and ternaries: e.g. "BasicSalary * 0.1", "Max(BasicSalary - 5000, 0)", "OtAmt > 0 ? OtAmt : 0"
    /// </summary>
    public static decimal Evaluate(string expression, Dictionary<string, decimal> variables)
    {
        if (string.IsNullOrWhiteSpace(expression))
            return 0m;

        var tokens = Tokenize(expression);
        int pos = 0;
        decimal result = ParseTernary(tokens, ref pos, variables);

        // Leftover tokens mean the input was not one complete expression: "1 2" stops after 1 and
        // reports 2, and a stray ")" fails the same way.
        if (pos != tokens.Count)
        {
            throw new ArgumentException($"Unexpected token: {tokens[pos]}");
        }

        return result;
    }

    /// <summary>
    /// Keeps each number, name or operator as its own string; the pattern consumes whitespace, and
    /// any other character aborts tokenizing.
    /// </summary>
    private static List<string> Tokenize(string expr)
    {
        var list = new List<string>();
        var matches = TokenRegex.Matches(expr);
        foreach (Match m in matches)
        {
            if (m.Groups["num"].Success)
                list.Add(m.Groups["num"].Value);
            else if (m.Groups["var"].Success)
                list.Add(m.Groups["var"].Value);
            else if (m.Groups["op"].Success)
                list.Add(m.Groups["op"].Value);
            else if (m.Groups["other"].Success)
                throw new ArgumentException($"Unexpected character: {m.Groups["other"].Value}");
        }
        return list;
    }

    /// <summary>
    /// Right-associative: both branches recurse into the full ternary, so "a ? b : c ? d : e" nests
    /// in the false branch. Both branches are computed before one is picked. With OtAmt = 150,
    /// "OtAmt &gt; 0 ? OtAmt : 0" gives condition 1 and returns 150.
    /// </summary>
    private static decimal ParseTernary(List<string> tokens, ref int pos, Dictionary<string, decimal> vars)
    {
        decimal condition = ParseComparison(tokens, ref pos, vars);

        if (pos < tokens.Count && tokens[pos] == "?")
        {
            pos++; // consume '?'
            decimal trueVal = ParseTernary(tokens, ref pos, vars);

            if (pos >= tokens.Count || tokens[pos] != ":")
            {
                throw new ArgumentException("Ternary operator missing ':'");
            }
            pos++; // consume ':'

            decimal falseVal = ParseTernary(tokens, ref pos, vars);

            // Any nonzero condition counts as true.
            return condition != 0m ? trueVal : falseVal;
        }

        return condition;
    }

    /// <summary>
    /// Comparisons yield 1 or 0 and chain left to right, so "3 &gt; 2 &gt; 1" becomes 1 &gt; 1,
    /// which is 0.
    /// </summary>
    private static decimal ParseComparison(List<string> tokens, ref int pos, Dictionary<string, decimal> vars)
    {
        decimal left = ParseAdditive(tokens, ref pos, vars);

        while (pos < tokens.Count)
        {
            var op = tokens[pos];
            if (op is ">=" or "<=" or ">" or "<" or "==" or "!=")
            {
                pos++;
                decimal right = ParseAdditive(tokens, ref pos, vars);
                left = op switch
                {
                    ">=" => left >= right ? 1m : 0m,
                    "<=" => left <= right ? 1m : 0m,
                    ">" => left > right ? 1m : 0m,
                    "<" => left < right ? 1m : 0m,
                    "==" => left == right ? 1m : 0m,
                    "!=" => left != right ? 1m : 0m,
                    _ => left
                };
            }
            else
            {
                break;
            }
        }

        return left;
    }

    /// <summary>
    /// Left-associative: "10 - 3 - 2" folds as (10 - 3) - 2 = 5.
    /// </summary>
    private static decimal ParseAdditive(List<string> tokens, ref int pos, Dictionary<string, decimal> vars)
    {
        decimal left = ParseMultiplicative(tokens, ref pos, vars);

        while (pos < tokens.Count)
        {
            var op = tokens[pos];
            if (op != "+" && op != "-")
                break;

            pos++;
            decimal right = ParseMultiplicative(tokens, ref pos, vars);
            left = op == "+" ? left + right : left - right;
        }

        return left;
    }

    /// <summary>
    /// Binds tighter than + and -; decimal division by zero throws DivideByZeroException.
    /// </summary>
    private static decimal ParseMultiplicative(List<string> tokens, ref int pos, Dictionary<string, decimal> vars)
    {
        decimal left = ParseUnary(tokens, ref pos, vars);

        while (pos < tokens.Count)
        {
            var op = tokens[pos];
            if (op != "*" && op != "/")
                break;

            pos++;
            decimal right = ParseUnary(tokens, ref pos, vars);
            left = op == "*" ? left * right : left / right;
        }

        return left;
    }

    /// <summary>
    /// A leading minus applies to one primary only, so "-a * b" parses as (-a) * b.
    /// </summary>
    private static decimal ParseUnary(List<string> tokens, ref int pos, Dictionary<string, decimal> vars)
    {
        if (pos < tokens.Count && tokens[pos] == "-")
        {
            pos++;
            return -ParsePrimary(tokens, ref pos, vars);
        }
        return ParsePrimary(tokens, ref pos, vars);
    }

    private static decimal ParsePrimary(List<string> tokens, ref int pos, Dictionary<string, decimal> vars)
    {
        if (pos >= tokens.Count)
            throw new ArgumentException("Unexpected end of expression");

        // The token is tried as a number first; names and punctuation fail to parse and fall
        // through to the checks below.
        var token = tokens[pos];

        // Number
        if (decimal.TryParse(token, NumberStyles.Any, CultureInfo.InvariantCulture, out var num))
        {
            pos++;
            return num;
        }

        // Function Call: Min(a, b), Max(a, b), Round(a, b)
        if (IsFunction(token) && pos + 1 < tokens.Count && tokens[pos + 1] == "(")
        {
            // Reached only when a function name is followed directly by "("; a bare function name
            // falls through to the variable lookup.
            pos += 2; // skip function name and '('
            var args = new List<decimal>();
            while (pos < tokens.Count && tokens[pos] != ")")
            {
                // Each argument is a full expression, so nested calls and ternaries work inside
                // the parentheses.
                args.Add(ParseTernary(tokens, ref pos, vars));
                if (pos < tokens.Count && tokens[pos] == ",")
                {
                    pos++; // skip comma
                }
            }

            if (pos >= tokens.Count || tokens[pos] != ")")
            {
                throw new ArgumentException($"Missing closing parenthesis for function {token}");
            }
            pos++; // skip ')'

            // Min and Max use only the first two arguments. Round defaults to 2 places and uses
            // the decimal default of rounding halves to even, so Round(2.345) gives 2.34.
            return token.ToLowerInvariant() switch
            {
                "min" => args.Count >= 2 ? Math.Min(args[0], args[1]) : args[0],
                "max" => args.Count >= 2 ? Math.Max(args[0], args[1]) : args[0],
                "round" => args.Count >= 2 ? Math.Round(args[0], (int)args[1]) : Math.Round(args[0], 2),
                _ => throw new ArgumentException($"Unknown function: {token}")
            };
        }

        // Grouping Parenthesis
        if (token == "(")
        {
            pos++;
            decimal result = ParseTernary(tokens, ref pos, vars);
            if (pos >= tokens.Count || tokens[pos] != ")")
                throw new ArgumentException("Missing closing parenthesis");
            pos++;
            return result;
        }

        // Lookup variable
        if (vars.TryGetValue(token, out var varVal))
        {
            pos++;
            return varVal;
        }

        // Variable names are matched with the comparer of the caller's dictionary; a name not
        // found there, or any other unmatched token, ends here.
        throw new ArgumentException($"Unknown token or variable: {token}");
    }

    private static bool IsFunction(string token)
    {
        return token.Equals("Min", StringComparison.OrdinalIgnoreCase) ||
               token.Equals("Max", StringComparison.OrdinalIgnoreCase) ||
               token.Equals("Round", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Two-character operators come before single characters in the alternation, so "&gt;=" is not
    /// split into "&gt;" and "=". Numbers are unsigned digits with an optional fraction.
    /// </summary>
    private static readonly Regex TokenRegex = new(
        @"\s*(?:(?<num>\d+(?:\.\d+)?)|(?<var>[A-Za-z][A-Za-z0-9]*)|(?<op>==|>=|<=|!=|[+\-*/?:(),><])|(?<other>.))\s*",
        RegexOptions.Compiled);
}
