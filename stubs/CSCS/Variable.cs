// Stand-in for the CSCS scripting language (SplitAndMerge), written from its callers: a script value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SplitAndMerge
{
    /// <summary>
    /// A script value: a number (booleans are 1 and 0), a string, an array, a .NET object, or
    /// nothing.
    /// </summary>
    public class Variable
    {
        public enum VarType { NONE, NUMBER, STRING, ARRAY, OBJECT }

        public static readonly Variable EmptyInstance = new Variable();

        public Variable()
        {
            Type = VarType.NONE;
        }

        public Variable(double value)
        {
            Type = VarType.NUMBER;
            Value = value;
        }

        public Variable(int value) : this((double)value)
        {
        }

        public Variable(long value) : this((double)value)
        {
        }

        public Variable(bool value) : this(value ? 1.0 : 0.0)
        {
        }

        public Variable(string value)
        {
            Type = value == null ? VarType.NONE : VarType.STRING;
            String = value;
        }

        public Variable(List<string> values)
        {
            Type = VarType.ARRAY;
            Tuple = values.Select(v => new Variable(v)).ToList();
        }

        public Variable(object value)
        {
            var v = FromObject(value);
            Type = v.Type;
            Value = v.Value;
            String = v.String;
            Tuple = v.Tuple;
            Object = v.Object;
        }

        private Variable(VarType type, object value)
        {
            Type = type;
            Object = value;
        }

        public VarType Type { get; }
        public double Value { get; }
        public string String { get; }
        public List<Variable> Tuple { get; }
        public object Object { get; }

        /// <summary>
        /// Script truth: a nonzero number, a non-empty string, an array, or an object.
        /// </summary>
        public bool IsTrue =>
            Type == VarType.NUMBER ? Value != 0 :
            Type == VarType.STRING ? String.Length > 0 && String != "0" && !String.Equals("false", StringComparison.OrdinalIgnoreCase) :
            Type != VarType.NONE;

        public static Variable FromObject(object value)
        {
            switch (value)
            {
                case null: return EmptyInstance;
                case Variable v: return v;
                case string s: return new Variable(s);
                case bool b: return new Variable(b);
                case Enum _: return new Variable(VarType.OBJECT, value);
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal:
                    return new Variable(c.ToDouble(CultureInfo.InvariantCulture));
                case IEnumerable<string> list: return new Variable(list.ToList());
                default: return new Variable(VarType.OBJECT, value);
            }
        }

        /// <summary>
        /// The value as a .NET object of the given type, for a call into .NET code.
        /// </summary>
        public object ToType(Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            switch (Type)
            {
                case VarType.NONE:
                    return type.IsValueType && type == target ? Activator.CreateInstance(type) : null;
                case VarType.OBJECT:
                    return type.IsInstanceOfType(Object) ? Object : Convert.ChangeType(Object, target, CultureInfo.InvariantCulture);
                case VarType.NUMBER:
                    if (target == typeof(bool)) return Value != 0;
                    if (target.IsEnum) return Enum.ToObject(target, (long)Value);
                    if (target == typeof(string)) return ToString();
                    if (target == typeof(object)) return Value;
                    return Convert.ChangeType(Value, target, CultureInfo.InvariantCulture);
                case VarType.STRING:
                    if (target == typeof(string) || target == typeof(object)) return String;
                    if (target.IsEnum) return Enum.Parse(target, String, true);
                    if (target == typeof(bool)) return String == "1" || bool.Parse(String);
                    return Convert.ChangeType(String, target, CultureInfo.InvariantCulture);
                default:
                    var strings = Tuple.Select(v => v.ToString()).ToList();
                    if (type.IsAssignableFrom(strings.GetType())) return strings;
                    if (type.IsAssignableFrom(typeof(string[]))) return strings.ToArray();
                    return Tuple;
            }
        }

        public override string ToString()
        {
            switch (Type)
            {
                case VarType.NUMBER:
                    return Value == Math.Floor(Value) && Math.Abs(Value) < 1e15
                        ? ((long)Value).ToString(CultureInfo.InvariantCulture)
                        : Value.ToString(CultureInfo.InvariantCulture);
                case VarType.STRING: return String;
                case VarType.ARRAY: return "{" + string.Join(", ", Tuple) + "}";
                case VarType.OBJECT: return Object.ToString();
                default: return string.Empty;
            }
        }
    }
}
