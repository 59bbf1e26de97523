// Stand-in for the CSCS scripting language (SplitAndMerge), written from its callers: a small
// interpreter of literals, variables, assignment, calls of registered and script functions
// (function f(a, b) { ... return x; }), if/else, comparisons and logic, member access and calls on
// .NET objects, print and include("file"). Scripts may run on several threads at once, as callbacks
// do: each thread has its own function calls, and all share the globals and functions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SplitAndMerge
{
    public class Interpreter
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Variable> _globals = new Dictionary<string, Variable>();
        private readonly Dictionary<string, ParserFunction> _functions = new Dictionary<string, ParserFunction>();
        private readonly Dictionary<string, Script.Function> _scriptFunctions = new Dictionary<string, Script.Function>();
        private readonly ThreadLocal<List<Dictionary<string, Variable>>> _calls =
            new ThreadLocal<List<Dictionary<string, Variable>>>(() => new List<Dictionary<string, Variable>>());
        private readonly ThreadLocal<Stack<string>> _includes = new ThreadLocal<Stack<string>>(() => new Stack<string>());

        private List<Dictionary<string, Variable>> _stack => _calls.Value;
        private Stack<string> _files => _includes.Value;

        /// <param name="maxStackLevels">Debugger stack levels; the stand-in has no debugger.</param>
        public Interpreter(int maxStackLevels)
        {
        }

        public event EventHandler<OutputAvailableEventArgs> OnOutput;

        public void RegisterFunction(string name, ParserFunction function, bool isNative = false)
        {
            function.InterpreterInstance = this;
            lock (_lock)
                _functions[name] = function;
        }

        /// <summary>
        /// Runs the script text; the result is the value of its last statement.
        /// </summary>
        public Variable Process(string script, string filename, bool mainFile, object context)
        {
            _files.Push(filename ?? string.Empty);
            try
            {
                return Script.Execute(Script.Parse(script), this);
            }
            finally
            {
                _files.Pop();
            }
        }

        public Variable Run(string functionName, Variable arg1, Variable arg2 = null, Variable arg3 = null) =>
            Run(functionName, new[] { arg1, arg2, arg3 }.Where(a => a != null).ToList());

        /// <summary>
        /// Calls the script function of that name; a name no script defined does nothing.
        /// </summary>
        public Variable Run(string functionName, List<Variable> args)
        {
            Script.Function function;
            lock (_lock)
            {
                if (!_scriptFunctions.TryGetValue(functionName, out function))
                    return Variable.EmptyInstance;
            }

            return CallScriptFunction(function, args ?? new List<Variable>());
        }

        /// <summary>
        /// Drops the function calls above the level, as after a script failed inside one.
        /// </summary>
        public void InvalidateStacksAfterLevel(int level)
        {
            if (_stack.Count > level)
                _stack.RemoveRange(level, _stack.Count - level);
        }

        internal void Print(string text) => OnOutput?.Invoke(this, new OutputAvailableEventArgs(text + Environment.NewLine));

        internal Variable Include(string file)
        {
            var current = _files.Count > 0 ? _files.Peek() : string.Empty;
            var candidates = new[]
            {
                file,
                Path.Combine(Path.GetDirectoryName(Path.GetFullPath(string.IsNullOrEmpty(current) ? "." : current)), file),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)
            };
            var path = candidates.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("Cannot include " + file);
            Process(File.ReadAllText(path), path, false, null);
            return Variable.EmptyInstance;
        }

        internal void Define(Script.Function function)
        {
            lock (_lock)
                _scriptFunctions[function.Name] = function;
        }

        internal bool TryGetVariable(string name, out Variable value)
        {
            if (_stack.Count > 0 && _stack[_stack.Count - 1].TryGetValue(name, out value))
                return true;
            lock (_lock)
                return _globals.TryGetValue(name, out value);
        }

        /// <summary>
        /// A function's parameters are its own; any other name is global, so that a handler can
        /// leave its results for the script.
        /// </summary>
        internal void SetVariable(string name, Variable value)
        {
            if (_stack.Count > 0 && _stack[_stack.Count - 1].ContainsKey(name))
            {
                _stack[_stack.Count - 1][name] = value;
                return;
            }

            lock (_lock)
                _globals[name] = value;
        }

        internal Variable Call(string name, List<Variable> args)
        {
            Script.Function function;
            ParserFunction native;
            lock (_lock)
            {
                _scriptFunctions.TryGetValue(name, out function);
                _functions.TryGetValue(name, out native);
            }

            if (function != null)
                return CallScriptFunction(function, args);
            if (native != null)
                return native.Call(args);
            switch (name)
            {
                case "print":
                    Print(string.Concat(args.Select(a => a.ToString())));
                    return Variable.EmptyInstance;
                case "include":
                    Utils.CheckArgs(args.Count, 1, name);
                    return Include(args[0].ToString());
                default:
                    throw new ArgumentException("Unknown function " + name);
            }
        }

        private Variable CallScriptFunction(Script.Function function, List<Variable> args)
        {
            if (args.Count != function.Parameters.Count)
                throw new ArgumentException($"{function.Name} expects {function.Parameters.Count} arguments, got {args.Count}");
            var locals = new Dictionary<string, Variable>();
            for (var i = 0; i < args.Count; i++)
                locals[function.Parameters[i]] = args[i];
            var level = _stack.Count;
            _stack.Add(locals);
            try
            {
                return Script.Execute(function.Body, this, true);
            }
            finally
            {
                InvalidateStacksAfterLevel(level);
            }
        }
    }
}
