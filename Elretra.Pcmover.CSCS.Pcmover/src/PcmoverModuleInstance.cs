/*
 * Binds one interpreter to the module by registering seven script functions on it. All but ToXml
 * and FromXml receive this instance, which gives them the interpreter, the module and its log.
 * RunCustomFunction lets other code call back into a script function by name.
 */
using System;
using SplitAndMerge;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.CSCS.Pcmover
{
    // This class is used to hold instance data for CscsPcmover.
    public class PcmoverModuleInstance : ICscsModuleInstance
    {
        #region Constructors

        public PcmoverModuleInstance(PcmoverModule module, Interpreter interpreter)
        {
            Module = module;
            InterpreterInstance = interpreter;

            interpreter.RegisterFunction("GetPcmover", new GetPcmoverFunction(this));
            interpreter.RegisterFunction("GetLoaderService", new GetLoaderFunction(this, isLoaderService: true));
            interpreter.RegisterFunction("GetLoaderUi", new GetLoaderFunction(this, isLoaderService: false));
            interpreter.RegisterFunction("GetDownload", new GetDownloadFunction(this));
            interpreter.RegisterFunction("GetUnified", new GetUnifiedFunction(this));
            interpreter.RegisterFunction("ToXml", new ToXmlFunction());
            interpreter.RegisterFunction("FromXml", new FromXmlFunction());
        }

        #endregion

        public Interpreter InterpreterInstance { get; }

        public PcmoverModule Module { get; }

        public LlTraceSource Ts => Module.Ts;


        /// <summary>
        /// Runs the script function named by callback with two arguments, success and then message,
        /// and returns its result. A null or empty name returns Variable.EmptyInstance without
        /// touching the interpreter, but a whitespace-only name is still passed to Run.
        /// </summary>
        internal Variable RunCustomFunction(string callback, bool success, string message)
        {
            if (String.IsNullOrEmpty(callback)) return Variable.EmptyInstance;
            return InterpreterInstance.Run(callback, new Variable(success), new Variable(message));
        }
    }
}
