// Stand-in for the CSCS scripting language (SplitAndMerge), written from its callers: the base of
// functions registered in .NET, their arguments, and the module interfaces.
using System;
using System.Collections.Generic;

namespace SplitAndMerge
{
    public class ParserFunction
    {
        public Interpreter InterpreterInstance { get; internal set; }

        protected virtual Variable Evaluate(ParsingScript script) => Variable.EmptyInstance;

        internal Variable Call(List<Variable> args) => Evaluate(new ParsingScript(args));
    }

    /// <summary>
    /// The call being evaluated; its arguments are already evaluated.
    /// </summary>
    public class ParsingScript
    {
        private readonly List<Variable> _args;

        internal ParsingScript(List<Variable> args)
        {
            _args = args;
        }

        public List<Variable> GetFunctionArgs(char start = '(', char end = ')') => _args;
    }

    public static class Utils
    {
        public static void CheckArgs(int count, int expected, string name, bool checkMaxOnly = false)
        {
            if (checkMaxOnly ? count > expected : count < expected)
            {
                throw new ArgumentException($"{name}: expected {expected} arguments, got {count}");
            }
        }

        public static string GetSafeString(List<Variable> args, int index, string defaultValue = "") =>
            index < args.Count ? args[index].ToString() : defaultValue;
    }

    public interface ICscsModuleInstance
    {
    }

    public interface ICscsModule
    {
        ICscsModuleInstance CreateInstance(Interpreter interpreter);

        void Terminate();
    }

    public class OutputAvailableEventArgs : EventArgs
    {
        public OutputAvailableEventArgs(string output)
        {
            Output = output;
        }

        public string Output { get; }
    }
}
