using Elretra.Tools.Helpers;
using System;

namespace Elretra.Pcmover.ScriptApi.Loader
{
    /// <summary>
    /// Opens the channel and only returns once the Loader service link is up.
    /// </summary>
    public class LoaderScriptClientBase : ScriptClientBase
    {
        /// <summary>
        /// Constructs a new LoaderScriptClientBase.
        /// </summary>
        public LoaderScriptClientBase(Uri uri, LlTraceSource ts)
            : base(uri, ts)
        {
        }

        public LoaderScriptClientBase(ScriptChannelBase channelBase, Uri uri, LlTraceSource ts) 
            : base(channelBase, uri, ts)
        {

        }

        /// <summary>
        /// Called after the Open() method action has finished
        /// </summary>
        protected override void FinishOpen()
        {
            // need to include the file and then initialize the Loader object
            ChannelBase.DoInvokeScript(LoaderScripts.IncludeFiles, true);
            // The include must run first so the connect function exists in the script session.
            ChannelBase.DoInvokeScript(LoaderScripts.InitLoaderBest, true);
            string value;
            // Polls until the status is anything but "2", giving up after 30 seconds; "2" is
            // treated as still connecting.
            if (ChannelBase.DoPoll(LoaderScripts.GetConnectionStatus, 
                scriptText => scriptText != "2", TimeSpan.FromSeconds(30.0), true, out value))
            {
                // Any settled status other than "1" counts as a failed connection.
                if (value != "1")
                {
                    ThrowCommunicationException("Unable to connect to Loader service", null);
                }
            }
            else
            {
                // The poll ended while the status was still "2".
                ThrowCommunicationException("Time out attempting to connect to Loader service", null);
            }
        }
    }
}
