// Stand-in for the CSCS scripting language (SplitAndMerge), written from its callers: the parser
// and the evaluator of the script language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SplitAndMerge
{
    internal static class Script
    {
        internal class Function
        {
            public string Name;
            public List<string> Parameters;
            public List<Statement> Body;
        }

        internal class Flow
        {
            public bool Returned;
        }

        #region Tokens

        private class Token
        {
            public string Text;
            public bool IsString;
            public bool IsNumber;
            public override string ToString() => Text;
        }

        private static readonly string[] Operators = { "==", "!=", "<=", ">=", "&&", "||", "(", ")", "{", "}", "[", "]", ",", ";", ".", "=", "<", ">", "+", "-", "*", "/", "%", "!" };

        private static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    while (i < text.Length && text[i] != '\n') i++;
                }
                else if (c == '"' || c == '\'')
                {
                    var s = new StringBuilder();
                    for (i++; i < text.Length && text[i] != c; i++)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                        {
                            i++;
                            s.Append(text[i] == 'n' ? '\n' : text[i] == 't' ? '\t' : text[i]);
                        }
                        else
                        {
                            s.Append(text[i]);
                        }
                    }

                    if (i++ >= text.Length) throw new FormatException("Unterminated string");
                    tokens.Add(new Token { Text = s.ToString(), IsString = true });
                }
                else if (char.IsDigit(c))
                {
                    var start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    tokens.Add(new Token { Text = text.Substring(start, i - start), IsNumber = true });
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    var start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    tokens.Add(new Token { Text = text.Substring(start, i - start) });
                }
                else
                {
                    var op = Operators.FirstOrDefault(o => string.CompareOrdinal(text, i, o, 0, o.Length) == 0)
                        ?? throw new FormatException($"Unexpected '{c}'");
                    tokens.Add(new Token { Text = op });
                    i += op.Length;
                }
            }

            return tokens;
        }

        #endregion

        #region Parser

        private class Parser
        {
            private readonly List<Token> _tokens;
            private int _pos;

            public Parser(string text)
            {
                _tokens = Tokenize(text);
            }

            private Token Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

            private bool IsOp(string op) => Peek != null && !Peek.IsString && !Peek.IsNumber && Peek.Text == op;

            private bool Accept(string op)
            {
                if (!IsOp(op)) return false;
                _pos++;
                return true;
            }

            private void Expect(string op)
            {
                if (!Accept(op)) throw new FormatException($"Expected '{op}' but found '{Peek?.Text ?? "end of script"}'");
            }

            private string Name()
            {
                var token = Peek;
                if (token == null || token.IsString || token.IsNumber || !(char.IsLetter(token.Text[0]) || token.Text[0] == '_'))
                    throw new FormatException($"Expected a name but found '{token?.Text ?? "end of script"}'");
                _pos++;
                return token.Text;
            }

            public List<Statement> Statements(bool inBlock)
            {
                var statements = new List<Statement>();
                while (Peek != null && !(inBlock && IsOp("}")))
                {
                    if (!Accept(";")) statements.Add(Statement());
                }

                return statements;
            }

            private List<Statement> Block()
            {
                Expect("{");
                var body = Statements(true);
                Expect("}");
                return body;
            }

            /// <summary>
            /// This stub parses only function definitions, if/else, return, blocks and expressions;
            /// CSCS itself also has loops such as while and for, which here would parse as a call
            /// to a function of that name.
            /// </summary>
            private Statement Statement()
            {
                if (Accept("function"))
                {
                    var function = new Function { Name = Name(), Parameters = new List<string>() };
                    Expect("(");
                    while (!Accept(")"))
                    {
                        function.Parameters.Add(Name());
                        if (!IsOp(")")) Expect(",");
                    }

                    function.Body = Block();
                    return new Definition { Function = function };
                }

                if (Accept("if"))
                {
                    Expect("(");
                    var condition = Expression();
                    Expect(")");
                    var statement = new If { Condition = condition, Then = Block() };
                    if (Accept("else"))
                        statement.Else = IsOp("if") ? new List<Statement> { Statement() } : Block();
                    return statement;
                }

                if (Accept("return"))
                    return new Return { Value = IsOp(";") || IsOp("}") || Peek == null ? null : Expression() };

                if (IsOp("{"))
                    return new BlockStatement { Body = Block() };

                return new ExpressionStatement { Expression = Expression() };
            }

            private Expression Expression()
            {
                var left = Binary(0);
                if (!Accept("=")) return left;
                if (!(left is NameExpression || left is MemberExpression))
                    throw new FormatException("Cannot assign to this expression");
                return new Assignment { Target = left, Value = Expression() };
            }

            private static readonly string[][] Levels =
            {
                new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", "<=", ">", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
            };

            private Expression Binary(int level)
            {
                if (level == Levels.Length) return Unary();
                var left = Binary(level + 1);
                string op;
                while ((op = Levels[level].FirstOrDefault(IsOp)) != null)
                {
                    _pos++;
                    left = new BinaryExpression { Op = op, Left = left, Right = Binary(level + 1) };
                }

                return left;
            }

            private Expression Unary()
            {
                if (Accept("!")) return new UnaryExpression { Op = "!", Operand = Unary() };
                if (Accept("-")) return new UnaryExpression { Op = "-", Operand = Unary() };
                return Postfix();
            }

            private List<Expression> Arguments()
            {
                var args = new List<Expression>();
                while (!Accept(")"))
                {
                    args.Add(Expression());
                    if (!IsOp(")")) Expect(",");
                }

                return args;
            }

            private Expression Postfix()
            {
                var expression = Primary();
                while (true)
                {
                    if (Accept("."))
                    {
                        var member = Name();
                        expression = Accept("(")
                            ? new MethodCall { Target = expression, Name = member, Arguments = Arguments() }
                            : (Expression)new MemberExpression { Target = expression, Name = member };
                    }
                    else if (Accept("["))
                    {
                        expression = new IndexExpression { Target = expression, Index = Expression() };
                        Expect("]");
                    }
                    else
                    {
                        return expression;
                    }
                }
            }

            private Expression Primary()
            {
                var token = Peek ?? throw new FormatException("Unexpected end of script");
                if (token.IsString || token.IsNumber)
                {
                    _pos++;
                    return new Literal
                    {
                        Value = token.IsString ? new Variable(token.Text) : new Variable(double.Parse(token.Text, CultureInfo.InvariantCulture))
                    };
                }

                if (Accept("("))
                {
                    var inner = Expression();
                    Expect(")");
                    return inner;
                }

                var name = Name();
                switch (name)
                {
                    case "true": return new Literal { Value = new Variable(true) };
                    case "false": return new Literal { Value = new Variable(false) };
                    case "null": return new Literal { Value = Variable.EmptyInstance };
                }

                return Accept("(") ? new FunctionCall { Name = name, Arguments = Arguments() } : (Expression)new NameExpression { Name = name };
            }
        }

        public static List<Statement> Parse(string text) => new Parser(text).Statements(false);

        /// <summary>
        /// Runs statements; the value is that of a return, or else of the last statement.
        /// </summary>
        public static Variable Execute(List<Statement> statements, Interpreter interpreter, bool isFunction = false)
        {
            var flow = new Flow();
            var result = Variable.EmptyInstance;
            foreach (var statement in statements)
            {
                result = statement.Execute(interpreter, flow);
                if (flow.Returned)
                    break;
            }

            return isFunction && !flow.Returned ? Variable.EmptyInstance : result;
        }

        #endregion

        #region Statements

        internal abstract class Statement
        {
            public abstract Variable Execute(Interpreter interpreter, Flow flow);
        }

        private class Definition : Statement
        {
            public Function Function;

            public override Variable Execute(Interpreter interpreter, Flow flow)
            {
                interpreter.Define(Function);
                return Variable.EmptyInstance;
            }
        }

        private class If : Statement
        {
            public Expression Condition;
            public List<Statement> Then;
            public List<Statement> Else;

            public override Variable Execute(Interpreter interpreter, Flow flow)
            {
                var body = Condition.Evaluate(interpreter).IsTrue ? Then : Else;
                return body == null ? Variable.EmptyInstance : new BlockStatement { Body = body }.Execute(interpreter, flow);
            }
        }

        private class BlockStatement : Statement
        {
            public List<Statement> Body;

            public override Variable Execute(Interpreter interpreter, Flow flow)
            {
                var result = Variable.EmptyInstance;
                foreach (var statement in Body)
                {
                    result = statement.Execute(interpreter, flow);
                    if (flow.Returned)
                        break;
                }

                return result;
            }
        }

        private class Return : Statement
        {
            public Expression Value;

            public override Variable Execute(Interpreter interpreter, Flow flow)
            {
                var value = Value?.Evaluate(interpreter) ?? Variable.EmptyInstance;
                flow.Returned = true;
                return value;
            }
        }

        private class ExpressionStatement : Statement
        {
            public Expression Expression;

            public override Variable Execute(Interpreter interpreter, Flow flow) => Expression.Evaluate(interpreter);
        }

        #endregion

        #region Expressions

        private abstract class Expression
        {
            public abstract Variable Evaluate(Interpreter interpreter);
        }

        private class Literal : Expression
        {
            public Variable Value;

            public override Variable Evaluate(Interpreter interpreter) => Value;
        }

        private class NameExpression : Expression
        {
            public string Name;

            public override Variable Evaluate(Interpreter interpreter) =>
                interpreter.TryGetVariable(Name, out var value) ? value : throw new ArgumentException("Unknown variable " + Name);
        }

        private class FunctionCall : Expression
        {
            public string Name;
            public List<Expression> Arguments;

            public override Variable Evaluate(Interpreter interpreter) =>
                interpreter.Call(Name, Arguments.Select(a => a.Evaluate(interpreter)).ToList());
        }

        private class Assignment : Expression
        {
            public Expression Target;
            public Expression Value;

            public override Variable Evaluate(Interpreter interpreter)
            {
                var value = Value.Evaluate(interpreter);
                if (Target is NameExpression name)
                {
                    interpreter.SetVariable(name.Name, value);
                }
                else
                {
                    var member = (MemberExpression)Target;
                    var target = ObjectOf(member.Target.Evaluate(interpreter), member.Name);
                    var property = Members.Property(target, member.Name);
                    property.SetValue(target, value.ToType(property.PropertyType));
                }

                return value;
            }
        }

        private static object ObjectOf(Variable value, string member) =>
            value.Type == Variable.VarType.OBJECT ? value.Object : throw new ArgumentException($"Cannot use .{member} on '{value}'");

        private class MemberExpression : Expression
        {
            public Expression Target;
            public string Name;

            public override Variable Evaluate(Interpreter interpreter)
            {
                var value = Target.Evaluate(interpreter);
                if (value.Type == Variable.VarType.ARRAY && Name.Equals("Size", StringComparison.OrdinalIgnoreCase))
                    return new Variable(value.Tuple.Count);
                var target = ObjectOf(value, Name);
                return Variable.FromObject(Members.Property(target, Name).GetValue(target));
            }
        }

        private class IndexExpression : Expression
        {
            public Expression Target;
            public Expression Index;

            public override Variable Evaluate(Interpreter interpreter)
            {
                var value = Target.Evaluate(interpreter);
                var index = (int)Index.Evaluate(interpreter).Value;
                return value.Type == Variable.VarType.ARRAY ? value.Tuple[index] : throw new ArgumentException($"'{value}' is not an array");
            }
        }

        private class MethodCall : Expression
        {
            public Expression Target;
            public string Name;
            public List<Expression> Arguments;

            public override Variable Evaluate(Interpreter interpreter)
            {
                var target = ObjectOf(Target.Evaluate(interpreter), Name);
                var args = Arguments.Select(a => a.Evaluate(interpreter)).ToList();
                return Variable.FromObject(Members.Invoke(target, Name, args));
            }
        }

        private class UnaryExpression : Expression
        {
            public string Op;
            public Expression Operand;

            public override Variable Evaluate(Interpreter interpreter)
            {
                var value = Operand.Evaluate(interpreter);
                return Op == "!" ? new Variable(!value.IsTrue) : new Variable(-Number(value));
            }
        }

        private static double Number(Variable value) =>
            value.Type == Variable.VarType.NUMBER ? value.Value : double.Parse(value.ToString(), CultureInfo.InvariantCulture);

        private class BinaryExpression : Expression
        {
            public string Op;
            public Expression Left;
            public Expression Right;

            public override Variable Evaluate(Interpreter interpreter)
            {
                var left = Left.Evaluate(interpreter);
                switch (Op)
                {
                    case "&&": return new Variable(left.IsTrue && Right.Evaluate(interpreter).IsTrue);
                    case "||": return new Variable(left.IsTrue || Right.Evaluate(interpreter).IsTrue);
                }

                var right = Right.Evaluate(interpreter);
                var numbers = left.Type == Variable.VarType.NUMBER && right.Type == Variable.VarType.NUMBER;
                switch (Op)
                {
                    case "==": return new Variable(Equal(left, right));
                    case "!=": return new Variable(!Equal(left, right));
                    case "+": return numbers ? new Variable(left.Value + right.Value) : new Variable(left.ToString() + right.ToString());
                }

                if (!numbers)
                {
                    var compare = string.CompareOrdinal(left.ToString(), right.ToString());
                    switch (Op)
                    {
                        case "<": return new Variable(compare < 0);
                        case "<=": return new Variable(compare <= 0);
                        case ">": return new Variable(compare > 0);
                        case ">=": return new Variable(compare >= 0);
                    }
                }

                double a = Number(left), b = Number(right);
                switch (Op)
                {
                    case "-": return new Variable(a - b);
                    case "*": return new Variable(a * b);
                    case "/": return new Variable(a / b);
                    case "%": return new Variable(a % b);
                    case "<": return new Variable(a < b);
                    case "<=": return new Variable(a <= b);
                    case ">": return new Variable(a > b);
                    default: return new Variable(a >= b);
                }
            }

            private static bool Equal(Variable left, Variable right)
            {
                if (left.Type == Variable.VarType.NUMBER && right.Type == Variable.VarType.NUMBER)
                    return left.Value == right.Value;
                if (left.Type == Variable.VarType.NONE || right.Type == Variable.VarType.NONE)
                    return left.Type == right.Type;
                if (left.Type == Variable.VarType.OBJECT && right.Type == Variable.VarType.OBJECT)
                    return Equals(left.Object, right.Object);
                // An enum value equals any of its names.
                var value = (left.Object ?? right.Object) as Enum;
                var name = left.Type == Variable.VarType.STRING ? left.String : right.String;
                if (value != null && name != null && Enum.IsDefined(value.GetType(), name))
                    return Equals(value, Enum.Parse(value.GetType(), name));
                return left.ToString() == right.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Public instance properties and methods of .NET objects, by name in any case; methods by
        /// argument count, also those that an object implements only for an interface.
        /// </summary>
        private static class Members
        {
            private const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

            private static IEnumerable<Type> Types(object target) => new[] { target.GetType() }.Concat(target.GetType().GetInterfaces());

            public static PropertyInfo Property(object target, string name) =>
                Types(target).Select(t => t.GetProperty(name, Public)).FirstOrDefault(p => p != null)
                ?? throw new ArgumentException($"{target.GetType().Name} has no property {name}");

            public static object Invoke(object target, string name, List<Variable> args)
            {
                var methods = Types(target).SelectMany(t => t.GetMethods(Public))
                    .Where(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count)
                    .ToList();
                if (methods.Count == 0)
                    throw new ArgumentException($"{target.GetType().Name} has no method {name} with {args.Count} arguments");

                foreach (var method in methods)
                {
                    object[] values;
                    try
                    {
                        values = method.GetParameters().Select((p, i) => args[i].ToType(p.ParameterType)).ToArray();
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
                    {
                        continue;
                    }

                    try
                    {
                        return method.Invoke(target, values);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw ex.InnerException;
                    }
                }

                throw new ArgumentException($"The arguments do not fit {target.GetType().Name}.{name}");
            }
        }
    }
}
