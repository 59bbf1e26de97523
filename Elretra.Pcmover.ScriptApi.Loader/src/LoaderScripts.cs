/*
 * Script text for the loader channel: three setup calls run in FinishOpen, and four iLoader calls
 * made by LoaderScriptClient.
 */
namespace Elretra.Pcmover.ScriptApi.Loader
{
    public static class LoaderScripts
    {
        public static string IncludeFiles = "include(\"Loader.cscs\");";
        public static string InitLoaderBest = "ConnectToLoaderBest();";
        public static string GetConnectionStatus = "GetLoaderConnectionStatus();";

        /// <summary>
        /// String.Format fills {0} with the numeric flags.
        /// </summary>
        public static string ILoaderGetLoaderInfo = "iLoader.GetLoaderInfo({0});";
        public static string ILoaderLoadNull = "iLoader.Load(null)";
        public static string ILoaderUninstallLoader = "iLoader.UninstallLoader()";
        public static string ILoaderUnload = "iLoader.Unload()";
    }
}
