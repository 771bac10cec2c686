/*
 * Turns a formula string into a one-parameter lambda over an item type in two passes. The Parser
 * constructor first splits the whole text into tokens that end with an End token. ParseAll then
 * walks those tokens by recursive descent and builds an expression tree. Every sub-expression it
 * builds is typed double, bool or string: field reads and function calls are brought to those
 * types at once, and the To* helpers convert between them where an operator or function demands
 * it. Errors surface as FormulaException with a character offset into the text. GetFields and
 * Functions share KindOf and the function names with Parse, so a caller can offer only what Parse
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace PECore
{
    /// <summary>
    /// Parses formulas over the fields of an item type into lambda
    /// expressions, and lists the functions a formula may call.
    /// </summary>
    public static class FormulaParser
    {
        /// <summary>
        /// Functions a formula may call, with their signatures and descriptions.
        /// </summary>
        public static IEnumerable<FormulaFunction> Functions
        {
            get { return functions; }
        }

        /// <summary>
        /// Fields of the item type a formula may read: its readable public
        /// properties of a kind a formula understands, sorted by name.
        /// </summary>
        public static List<FormulaField> GetFields(Type itemType)
        {
            var fields = new List<FormulaField>();

            foreach (var property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers and write-only properties are skipped, because a formula names a field
                // without arguments and must be able to read it.
                if (!property.CanRead || property.GetIndexParameters().Length != 0)
                {
                    continue;
                }

                // KindOf returns null for any type a formula cannot use, such as DateTime or a
                // class, so those properties are left out here even though Parse can still reach
                // inside a class through a dotted name.
                string kind = KindOf(property.PropertyType);
                if (kind == null)
                {
                    continue;
                }

                fields.Add(new FormulaField
                {
                    Name = property.Name,
                    Type = property.PropertyType,
                    Kind = kind,
                });
            }

            // Sorting is case-insensitive, so "price" and "Model" come out as Model, price.
            return fields.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Fields may be nested — "Make.Name" or "Model.YearFrom". Any
        /// chain of properties works.
        /// </summary>
        public static LambdaExpression Parse(string text, Type itemType)
        {
            // Null, empty and whitespace-only text all report the same empty-formula error at
            // offset 0, before any tokenizing.
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new FormulaException("Формулата е празна.", 0);
            }

            // The constructor tokenizes the whole text, so a bad character, an unclosed quote or
            // bracket, or an unreadable number throws here before any grammar is checked.
            var parser = new Parser(text, itemType);
            // The field reads inside body are built on this parser's Item parameter, so the lambda
            // must use that same parameter object; a new ParameterExpression with the same name
            // would not bind them.
            Expression body = parser.ParseAll();

            // Numbers and text are both useful ("Brand + ' ' + Model"), so
            // the lambda always produces an object.
            return Expression.Lambda(Expression.Convert(body, typeof(object)), parser.Item);
        }

        /// <summary>
        /// Returns null instead of throwing when the formula is invalid.
        /// </summary>
        public static LambdaExpression TryParse(string text, Type itemType)
        {
            // Only FormulaException becomes null; any other exception, such as the one
            // Expression.Parameter raises for a null itemType, still propagates.
            try
            {
                return Parse(text, itemType);
            }
            catch (FormulaException)
            {
                return null;
            }
        }

        /// <summary>
        /// Kinds a formula may read: numbers, yes/no and text.
        /// </summary>
        private static string KindOf(Type type)
        {
            // int? and the other nullable forms count as their underlying type. The returned label
            // doubles as a tag: Field compares it with "число" to decide whether to convert to
            // double.
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(double) || underlying == typeof(float) || underlying == typeof(decimal)
                || underlying == typeof(int) || underlying == typeof(long) || underlying == typeof(short) || underlying == typeof(byte) || underlying == typeof(uint))
            {
                return "число";
            }
            if (underlying == typeof(bool))
            {
                return "да/не";
            }
            if (underlying == typeof(string))
            {
                return "текст";
            }
            return null;
        }

        /// <summary>
        /// Signature and description of each function a formula may call.
        /// </summary>
        private static readonly FormulaFunction[] functions = new FormulaFunction[]
        {
            new FormulaFunction { Name = "Abs", Signature = "Abs(x)", Description = "Абсолютна стойност" },
            new FormulaFunction { Name = "Round", Signature = "Round(x; n)", Description = "Закръгляне до n знака (по подразбиране 0)" },
            new FormulaFunction { Name = "Floor", Signature = "Floor(x)", Description = "Закръгляне надолу" },
            new FormulaFunction { Name = "Ceiling", Signature = "Ceiling(x)", Description = "Закръгляне нагоре" },
            new FormulaFunction { Name = "Truncate", Signature = "Truncate(x)", Description = "Цялата част" },
            new FormulaFunction { Name = "Min", Signature = "Min(a; b)", Description = "По-малкото от двете" },
            new FormulaFunction { Name = "Max", Signature = "Max(a; b)", Description = "По-голямото от двете" },
            new FormulaFunction { Name = "Pow", Signature = "Pow(x; y)", Description = "x на степен y" },
            new FormulaFunction { Name = "Sqrt", Signature = "Sqrt(x)", Description = "Корен квадратен" },
            new FormulaFunction { Name = "Sign", Signature = "Sign(x)", Description = "Знак: -1, 0 или 1" },
            new FormulaFunction { Name = "Log", Signature = "Log(x)", Description = "Натурален логаритъм" },
            new FormulaFunction { Name = "Log10", Signature = "Log10(x)", Description = "Десетичен логаритъм" },
            new FormulaFunction { Name = "Exp", Signature = "Exp(x)", Description = "e на степен x" },
            new FormulaFunction { Name = "If", Signature = "If(условие; да; не)", Description = "Стойност според условието" },
            new FormulaFunction { Name = "Len", Signature = "Len(текст)", Description = "Дължина на текста" },
        };

        #region Tokens

        private enum TokenKind
        {
            Number,
            String,
            Identifier,
            Operator,
            LeftParen,
            RightParen,
            Separator,
            End,
        }

        /// <summary>
        /// Position is the offset of the token's first character, used in error reports. Number is
        /// filled only for Number tokens, and for String tokens Text holds the unquoted content.
        /// </summary>
        private class Token
        {
            public TokenKind Kind;
            public string Text;
            public double Number;
            public int Position;
        }

        #endregion

        #region Parser

        /// <summary>
        /// Holds one formula's tokens and a cursor into them; the cursor only moves forward, so
        /// each parse needs a fresh instance.
        /// </summary>
        private class Parser
        {
            private readonly string text;
            private readonly Type itemType;
            private readonly List<Token> tokens = new List<Token>();
            /// <summary>
            /// Index of the current token. It advances only after the current token has been
            /// checked, and nothing ever matches End, so it never moves past the End token and
            /// Current always has a token to return.
            /// </summary>
            private int index;

            public ParameterExpression Item { get; private set; }

            public Parser(string text, Type itemType)
            {
                this.text = text;
                this.itemType = itemType;
                Item = Expression.Parameter(itemType, "row");
                Tokenize();
            }

            private Token Current
            {
                get { return tokens[index]; }
            }

            public Expression ParseAll()
            {
                Expression result = ParseOr();
                // Tokens left over after a full expression are an error: "1 2" stops at the 2, and
                // "a < b < c" stops at the second "<" because only one comparison is taken.
                if (Current.Kind != TokenKind.End)
                {
                    throw new FormulaException("Неочаквано „" + Current.Text + "“.", Current.Position);
                }
                return result;
            }

            #region Lexer

            private void Tokenize()
            {
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];

                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                        continue;
                    }

                    int start = i;

                    // A number may start with a digit or with a dot followed by a digit, so ".5"
                    // reads as 0.5, while a lone "." falls through to the unknown-character error.
                    if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                    {
                        // Digits and dots are gathered without counting the dots, so "1.2.3"
                        // becomes one token that TryParse then rejects, reported at its start
                        // offset.
                        while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                        {
                            i++;
                        }
                        // An exponent is taken only when digits follow the e and its optional
                        // sign: "2e3" is 2000, while in "2e" or "2ex" the e is left for the
                        // identifier rule.
                        if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                        {
                            int save = i + 1;
                            if (save < text.Length && (text[save] == '+' || text[save] == '-'))
                            {
                                save++;
                            }
                            if (save < text.Length && char.IsDigit(text[save]))
                            {
                                i = save;
                                while (i < text.Length && char.IsDigit(text[i]))
                                {
                                    i++;
                                }
                            }
                        }

                        string number = text.Substring(start, i - start);
                        double value;
                        // Invariant culture makes the dot the only decimal mark whatever the
                        // user's culture, which leaves the comma free to separate function
                        // arguments.
                        if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            throw new FormulaException("Невалидно число „" + number + "“.", start);
                        }
                        Add(TokenKind.Number, number, start).Number = value;
                        continue;
                    }

                    if (char.IsLetter(c) || c == '_')
                    {
                        // After the first letter or underscore, letters, digits, underscores and
                        // dots all continue the name.
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                        {
                            i++;
                        }
                        // A dot stays in the name so a chain of properties
                        // reads as one field.
                        Add(TokenKind.Identifier, text.Substring(start, i - start), start);
                        continue;
                    }

                    if (c == '[')
                    {
                        // A bracketed name runs to the first "]" and is trimmed, so "[ Make.Name
                        // ]" yields the same identifier as Make.Name; a "]" cannot appear inside
                        // it.
                        int close = text.IndexOf(']', i + 1);
                        if (close < 0)
                        {
                            throw new FormulaException("Липсва „]“.", start);
                        }
                        Add(TokenKind.Identifier, text.Substring(i + 1, close - i - 1).Trim(), start);
                        i = close + 1;
                        continue;
                    }

                    // A string opens with either quote and closes only on the same quote, so an
                    // apostrophe inside double quotes needs no doubling.
                    if (c == '"' || c == '\'')
                    {
                        var value = new StringBuilder();
                        i++;
                        while (true)
                        {
                            if (i >= text.Length)
                            {
                                throw new FormulaException("Липсват затварящи кавички.", start);
                            }
                            if (text[i] == c)
                            {
                                // A doubled quote inside a string is a quote:
                                //   a + 'out''s'
                                if (i + 1 < text.Length && text[i + 1] == c)
                                {
                                    value.Append(c);
                                    i += 2;
                                    continue;
                                }
                                i++;
                                break;
                            }
                            value.Append(text[i]);
                            i++;
                        }
                        Add(TokenKind.String, value.ToString(), start);
                        continue;
                    }

                    if (c == '(') { Add(TokenKind.LeftParen, "(", start); i++; continue; }
                    if (c == ')') { Add(TokenKind.RightParen, ")", start); i++; continue; }
                    // Comma and semicolon are interchangeable argument separators.
                    if (c == ',' || c == ';') { Add(TokenKind.Separator, c.ToString(), start); i++; continue; }

                    // Two-character operators are tried first so "<=" is not split into "<" and
                    // "="; at the last character two is null and only the single-character check
                    // applies.
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "==" || two == "&&" || two == "||")
                    {
                        Add(TokenKind.Operator, two, start);
                        i += 2;
                        continue;
                    }

                    // A lone "=" means equality, the same as "==". A character not matched above,
                    // such as a single "&" or "|", is rejected below.
                    if ("+-*/%^<>=!".IndexOf(c) >= 0)
                    {
                        Add(TokenKind.Operator, c.ToString(), start);
                        i++;
                        continue;
                    }

                    throw new FormulaException("Непознат знак „" + c + "“.", start);
                }

                // The End token sits at text.Length, so an error about a formula ending early
                // points just past its last character.
                Add(TokenKind.End, "край на формулата", text.Length);
            }

            private Token Add(TokenKind kind, string value, int position)
            {
                var token = new Token { Kind = kind, Text = value, Position = position };
                tokens.Add(token);
                return token;
            }

            #endregion

            #region Grammar
            //
            // Recursive descent, one method per precedence level:
            //
            //   or → and → not → comparison → additive → multiplicative → unary → power → primary
            //
            // Operators also accept their words (and, or, not) in either case.

            private bool IsOperator(params string[] values)
            {
                // Word operators arrive as Identifier tokens, so "AND", "Or" or "not" match here
                // in any case, while the symbol forms need an exact match.
                if (Current.Kind == TokenKind.Operator && values.Contains(Current.Text))
                {
                    return true;
                }
                return Current.Kind == TokenKind.Identifier &&
                    values.Any(v => string.Equals(v, Current.Text, StringComparison.OrdinalIgnoreCase));
            }

            private Expression ParseOr()
            {
                Expression left = ParseAnd();
                // The loop makes or left-associative; OrElse and AndAlso skip the right side at
                // run time once the left side decides the result.
                while (IsOperator("or", "||"))
                {
                    Token token = Current;
                    index++;
                    left = Expression.OrElse(ToBool(left, token), ToBool(ParseAnd(), token));
                }
                return left;
            }

            private Expression ParseAnd()
            {
                Expression left = ParseNot();
                while (IsOperator("and", "&&"))
                {
                    Token token = Current;
                    index++;
                    left = Expression.AndAlso(ToBool(left, token), ToBool(ParseNot(), token));
                }
                return left;
            }

            private Expression ParseNot()
            {
                // not sits above comparison, so "not a = b" means not (a = b), and "not not x"
                // recurses to apply both.
                if (IsOperator("not", "!"))
                {
                    Token token = Current;
                    index++;
                    return Expression.Not(ToBool(ParseNot(), token));
                }
                return ParseComparison();
            }

            private Expression ParseComparison()
            {
                Expression left = ParseAdditive();
                // At most one comparison is taken; a second one is left for ParseAll to reject.
                if (!IsOperator("=", "==", "<>", "!=", "<", ">", "<=", ">="))
                {
                    return left;
                }

                Token token = Current;
                index++;
                Expression right = ParseAdditive();

                // If either side is text, the other side is turned into text and both are compared
                // with ordinal string.Equals. So Price = '10' compares the formatted number with
                // "10", and only = and <> are allowed.
                if (left.Type == typeof(string) || right.Type == typeof(string))
                {
                    MethodCallExpression equals = Expression.Call(
                        typeof(string).GetMethod("Equals", new Type[] { typeof(string), typeof(string) }),
                        ToText(left), ToText(right));
                    switch (token.Text)
                    {
                        case "=": case "==": return equals;
                        case "<>": case "!=": return Expression.Not(equals);
                        default: throw new FormulaException("Текст се сравнява само с = и <>.", token.Position);
                    }
                }

                // Two yes/no values compare directly for = and <>. Any other operator falls
                // through to the numeric case, so true > false is read as 1 > 0.
                if (left.Type == typeof(bool) && right.Type == typeof(bool))
                {
                    switch (token.Text)
                    {
                        case "=": case "==": return Expression.Equal(left, right);
                        case "<>": case "!=": return Expression.NotEqual(left, right);
                    }
                }

                // Mixed yes/no and number sides meet as numbers, so true = 1 is true.
                Expression a = ToNumber(left, token);
                Expression b = ToNumber(right, token);
                switch (token.Text)
                {
                    case "=": case "==": return Expression.Equal(a, b);
                    case "<>": case "!=": return Expression.NotEqual(a, b);
                    case "<": return Expression.LessThan(a, b);
                    case ">": return Expression.GreaterThan(a, b);
                    case "<=": return Expression.LessThanOrEqual(a, b);
                    default: return Expression.GreaterThanOrEqual(a, b);
                }
            }

            private Expression ParseAdditive()
            {
                Expression left = ParseMultiplicative();
                while (IsOperator("+", "-"))
                {
                    Token token = Current;
                    index++;
                    Expression right = ParseMultiplicative();

                    // "+" also joins text when either side is text.
                    if (token.Text == "+" && (left.Type == typeof(string) || right.Type == typeof(string)))
                    {
                        // Joining runs left to right, so 1 + 2 + 'x' gives "3x" while 'x' + 1 + 2
                        // gives "x12". A null text field joins as empty, because string.Concat
                        // treats null that way.
                        left = Expression.Call(typeof(string).GetMethod("Concat", new Type[] { typeof(string), typeof(string) }),
                            ToText(left), ToText(right));
                        continue;
                    }

                    // With no text on either side, "-" always demands numbers, so 'a' - 1 fails
                    // even though 'a' + 1 joins.
                    left = token.Text == "+"
                        ? (Expression)Expression.Add(ToNumber(left, token), ToNumber(right, token))
                        : Expression.Subtract(ToNumber(left, token), ToNumber(right, token));
                }
                return left;
            }

            private Expression ParseMultiplicative()
            {
                Expression left = ParseUnary();
                while (IsOperator("*", "/", "%"))
                {
                    Token token = Current;
                    index++;
                    // Both sides must be numbers or yes/no. All arithmetic is on double, so 1 / 0
                    // gives infinity and 7 % 2.5 gives 2 instead of throwing.
                    Expression a = ToNumber(left, token);
                    Expression b = ToNumber(ParseUnary(), token);
                    left = token.Text == "*" ? Expression.Multiply(a, b)
                         : token.Text == "/" ? Expression.Divide(a, b)
                         : (Expression)Expression.Modulo(a, b);
                }
                return left;
            }

            private Expression ParseUnary()
            {
                // Unary minus binds looser than "^" because its operand comes through ParsePower,
                // so -2^2 is -(2^2) = -4. Unary plus still forces a number, so +'a' fails.
                if (IsOperator("-", "+"))
                {
                    Token token = Current;
                    index++;
                    Expression operand = ToNumber(ParseUnary(), token);
                    return token.Text == "-" ? Expression.Negate(operand) : operand;
                }
                return ParsePower();
            }

            private Expression ParsePower()
            {
                Expression left = ParsePrimary();
                if (IsOperator("^"))
                {
                    Token token = Current;
                    index++;
                    // The exponent goes through ParseUnary, which comes back here, so 2^3^2 groups
                    // as 2^(3^2) = 512 and 2^-1 is 0.5.
                    Expression exponent = ToNumber(ParseUnary(), token);
                    return Expression.Power(ToNumber(left, token), exponent);
                }
                return left;
            }

            private Expression ParsePrimary()
            {
                Token token = Current;
                switch (token.Kind)
                {
                    case TokenKind.Number:
                        index++;
                        // Every numeric literal is a double constant, matching the double-only
                        // arithmetic.
                        return Expression.Constant(token.Number);

                    case TokenKind.String:
                        index++;
                        return Expression.Constant(token.Text);

                    case TokenKind.LeftParen:
                    {
                        index++;
                        Expression inner = ParseOr();
                        Expect(TokenKind.RightParen, "Липсва „)“.");
                        return inner;
                    }

                    case TokenKind.Identifier:
                    {
                        index++;
                        // An identifier directly followed by "(" is a function call. Otherwise
                        // true and false, in any case, are literals, and any other name is a
                        // field.
                        if (Current.Kind == TokenKind.LeftParen)
                        {
                            return ParseFunction(token);
                        }
                        if (string.Equals(token.Text, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            return Expression.Constant(true);
                        }
                        if (string.Equals(token.Text, "false", StringComparison.OrdinalIgnoreCase))
                        {
                            return Expression.Constant(false);
                        }
                        return Field(token);
                    }

                    default:
                        throw new FormulaException(token.Kind == TokenKind.End
                            ? "Формулата свършва неочаквано."
                            : "Неочаквано „" + token.Text + "“.", token.Position);
                }
            }

            private Expression Field(Token token)
            {
                // Starts from the row parameter and reads each dot-separated part as a property of
                // the previous part's type.
                Expression current = Item;
                Type currentType = itemType;
                // Set when an intermediate object in the chain is null, so the read yields the
                // final type's default instead of failing.
                Expression guard = null;

                // "Make.Name" reads the Name of the row's Make — each part
                // is a property of the one before it.
                foreach (string part in token.Text.Split('.'))
                {
                    // The lookup ignores case, so make.name finds Make.Name.
                    PropertyInfo property = currentType.GetProperty(part,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null || property.GetIndexParameters().Length != 0)
                    {
                        throw new FormulaException("Непознато поле „" + token.Text + "“.", token.Position);
                    }
                    if (current != Item && !current.Type.IsValueType)
                    {
                        Expression isNull = Expression.ReferenceEqual(current, Expression.Constant(null, current.Type));
                        guard = guard == null ? isNull : Expression.OrElse(guard, isNull);
                    }
                    current = Expression.Property(current, property);
                    currentType = property.PropertyType;
                }

                // Only the final property needs a formula kind; the parts before it may be of any
                // class.
                string kind = KindOf(currentType);
                if (kind == null)
                {
                    throw new FormulaException("Полето „" + token.Text + "“ не е число, текст или да/не.", token.Position);
                }

                // A null nullable value reads as the type's default, so a null int? counts as 0
                // and a null bool? as false.
                Type underlying = Nullable.GetUnderlyingType(currentType);
                if (underlying != null)
                {
                    current = Expression.Call(current, currentType.GetMethod("GetValueOrDefault", Type.EmptyTypes));
                    currentType = underlying;
                }

                // Every numeric field becomes double here, which is what keeps the parser's types
                // to double, bool and string.
                if (kind == "число" && currentType != typeof(double))
                {
                    current = Expression.Convert(current, typeof(double));
                }
                if (guard != null)
                {
                    current = Expression.Condition(guard, Expression.Default(current.Type), current);
                }
                return current;
            }

            private Expression ParseFunction(Token name)
            {
                index++; // "("
                var args = new List<Expression>();
                var positions = new List<int>();
                // An empty list such as Abs() is parsed as zero arguments and left for Count to
                // reject.
                if (Current.Kind != TokenKind.RightParen)
                {
                    while (true)
                    {
                        positions.Add(Current.Position);
                        // Each argument is a full expression and may include comparisons and
                        // logic.
                        args.Add(ParseOr());
                        if (Current.Kind == TokenKind.Separator)
                        {
                            // A separator must be followed by an argument: in "Min(1;)" the ")"
                            // reaches ParsePrimary and is reported as unexpected.
                            index++;
                            continue;
                        }
                        break;
                    }
                }
                // The closing parenthesis is checked before the name, so an unknown function with
                // a broken argument list reports the list first.
                Expect(TokenKind.RightParen, "Липсва „)“ след аргументите на " + name.Text + ".");

                // Names match in any case, and iif is accepted as a second name for If.
                string function = name.Text.ToLowerInvariant();
                switch (function)
                {
                    case "abs": case "log": case "exp": case "floor": case "log10":
                    case "ceiling": case "truncate": case "sqrt":
                    {
                        Count(name, args, 1, 1);
                        // Capital maps the lowercase name back to the Math method name, e.g.
                        // ceiling to Ceiling, and the double overload is chosen explicitly.
                        MethodInfo math = typeof(Math).GetMethod(Capital(function), new Type[] { typeof(double) });
                        return Expression.Call(math, ToNumber(args[0], name));
                    }

                    case "sign":
                    {
                        Count(name, args, 1, 1);
                        MethodInfo math = typeof(Math).GetMethod("Sign", new Type[] { typeof(double) });
                        // Math.Sign returns int, so the result is widened to double to stay within
                        // the parser's types.
                        return Expression.Convert(Expression.Call(math, ToNumber(args[0], name)), typeof(double));
                    }

                    case "round":
                    {
                        Count(name, args, 1, 2);
                        // Halves round away from zero, so Round(2.5) is 3 and Round(-1.25; 1) is
                        // -1.3.
                        MethodInfo math = typeof(Math).GetMethod("Round",
                            new Type[] { typeof(double), typeof(int), typeof(MidpointRounding) });
                        Expression value = ToNumber(args[0], name);
                        // The digits argument is converted to int by truncation, so Round(x; 1.9)
                        // rounds to one place; with a single argument it rounds to a whole number.
                        Expression digits = args.Count > 1 ? Expression.Convert(ToNumber(args[1], name), typeof(int)) : Expression.Constant(0);
                        return Expression.Call(math, value, digits, Expression.Constant(MidpointRounding.AwayFromZero));
                    }

                    case "min": case "max": case "pow":
                    {
                        Count(name, args, 2, 2);
                        MethodInfo math = typeof(Math).GetMethod(function == "pow" ? "Pow" : Capital(function),
                            new Type[] { typeof(double), typeof(double) });
                        return Expression.Call(math, ToNumber(args[0], name), ToNumber(args[1], name));
                    }

                    case "iif": case "if":
                    {
                        Count(name, args, 3, 3);
                        // Condition needs both branches to share a type. If either branch is text,
                        // both become text; otherwise both become numbers. So If(c; 'да'; 5)
                        // yields "да" or "5".
                        Expression yes = args[1];
                        Expression no = args[2];
                        if (yes.Type != no.Type)
                        {
                            if (yes.Type == typeof(string) || no.Type == typeof(string))
                            {
                                yes = ToText(yes);
                                no = ToText(no);
                            }
                            else
                            {
                                yes = ToNumber(yes, name);
                                no = ToNumber(no, name);
                            }
                        }
                        // The condition may be a number, with any non-zero value counting as true.
                        return Expression.Condition(ToBool(args[0], name), yes, no);
                    }

                    case "len":
                    {
                        Count(name, args, 1, 1);
                        // The argument is turned into text first, so Len(12.345) measures the
                        // number formatted with at most two decimals, 5 characters. Null text
                        // gives 0.
                        Expression value = ToText(args[0]);
                        return Expression.Convert(Expression.Condition(
                            Expression.Equal(value, Expression.Constant(null, typeof(string))),
                            Expression.Constant(0),
                            Expression.Property(value, "Length")), typeof(double));
                    }

                    default:
                        throw new FormulaException("Непозната функция „" + name.Text + "“.", name.Position);
                }
            }

            private static string Capital(string name)
            {
                return name == "log10" ? "Log10" : char.ToUpperInvariant(name[0]) + name.Substring(1);
            }

            private static void Count(Token name, List<Expression> args, int min, int max)
            {
                // A wrong count reports the function as written, at its position, with the
                // expected count or range.
                if (args.Count < min || args.Count > max)
                {
                    throw new FormulaException(min == max
                        ? name.Text + " иска " + min + (min == 1 ? " аргумент." : " аргумента.")
                        : name.Text + " иска от " + min + " до " + max + " аргумента.", name.Position);
                }
            }

            #endregion

            #region Conversions

            private void Expect(TokenKind kind, string message)
            {
                // The cursor advances only on a match, so the error position points at whatever
                // token was found instead.
                if (Current.Kind != kind)
                {
                    throw new FormulaException(message, Current.Position);
                }
                index++;
            }

            /// <summary>
            /// Text is the only type refused here; yes/no becomes 1 or 0, so true + true is 2. The
            /// error names the operator or function token that needed the number.
            /// </summary>
            private static Expression ToNumber(Expression expression, Token token)
            {
                if (expression.Type == typeof(double))
                {
                    return expression;
                }
                if (expression.Type == typeof(bool))
                {
                    return Expression.Condition(expression, Expression.Constant(1.0), Expression.Constant(0.0));
                }
                throw new FormulaException("„" + token.Text + "“ иска число, а не текст.", token.Position);
            }

            /// <summary>
            /// A number counts as true when it is non-zero, so If(Qty; ...) tests Qty &lt;&gt; 0;
            /// text is refused.
            /// </summary>
            private static Expression ToBool(Expression expression, Token token)
            {
                if (expression.Type == typeof(bool))
                {
                    return expression;
                }
                if (expression.Type == typeof(double))
                {
                    return Expression.NotEqual(expression, Expression.Constant(0.0));
                }
                throw new FormulaException("„" + token.Text + "“ иска условие (да/не).", token.Position);
            }

            private static Expression ToText(Expression expression)
            {
                if (expression.Type == typeof(string))
                {
                    return expression;
                }
                if (expression.Type == typeof(double))
                {
                    // Numbers print with at most two decimals in the current culture, so 3.14159
                    // becomes "3.14" and 2.0 becomes "2"; a culture with a decimal comma prints a
                    // comma.
                    return Expression.Call(expression, typeof(double).GetMethod("ToString", new Type[] { typeof(string), typeof(IFormatProvider) }),
                        Expression.Constant("0.##"), Expression.Constant(CultureInfo.CurrentCulture, typeof(IFormatProvider)));
                }
                // Anything else prints through its own ToString.
                return Expression.Call(expression, expression.Type.GetMethod("ToString", Type.EmptyTypes));
            }
            #endregion
        }

        #endregion
    }
}
