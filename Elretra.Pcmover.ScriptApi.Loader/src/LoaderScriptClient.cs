/*
 * Runs loader operations remotely: each method sends a fixed or formatted script through
 * Channel.InvokeScript and converts the returned string into a LoaderInfo, LoadResult or bool.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Elretra.Tools.Helpers;
using Elretra.PcmoverLoad.Contracts;

namespace Elretra.Pcmover.ScriptApi.Loader
{
    public class LoaderScriptClient : LoaderScriptClientBase, IPcmoverLoaderBase
    {
        /// <summary>
        /// Constructs a new LoaderScriptClient.
        /// </summary>
        public LoaderScriptClient(Uri uri, LlTraceSource ts)
            : base(uri, ts)
        {}

        public LoaderScriptClient(ScriptChannelBase channelBase, Uri uri, LlTraceSource ts)
            : base(channelBase, uri, ts)
        { }

        #region IPcmoverLoader Members

        public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags)
        {
            // Casting to int puts the flags' numeric value, not the enum name, into the script's
            // {0} placeholder.
            string scriptText = String.Format(LoaderScripts.ILoaderGetLoaderInfo, (int)flags);
            string ret = Channel.InvokeScript(scriptText);
            return new LoaderInfo(ret);
        }

        public LoadResult Load(IDictionary environment)
        {
            // Only a null environment is supported: any dictionary, even an empty one, throws
            // before a script is sent.
            if (environment != null)
            {
                throw new NotImplementedException();
            }

            // The script's text reply is parsed into a LoadResult value by the inherited helper.
            return ScriptResultToEnum<LoadResult>(Channel.InvokeScript(LoaderScripts.ILoaderLoadNull));

        }

        public bool UninstallLoader()
        {
            return ScriptResultToBool(Channel.InvokeScript(LoaderScripts.ILoaderUninstallLoader));
        }

        public LoadResult Unload()
        {
           return ScriptResultToEnum<LoadResult>(Channel.InvokeScript(LoaderScripts.ILoaderUnload));
        }

        #endregion
    }
}
