using System.IO;
using System.Xml.Linq;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// A policy file (.pol): the XML document that the engine is given to run a transfer by.
    /// </summary>
    public class DefaultPolicy
    {
        private XDocument _document;

        /// <summary>
        /// Null when there is no policy at that path.
        /// </summary>
        public static DefaultPolicy Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return new DefaultPolicy { _document = XDocument.Load(path) };
        }

        public string GetPolicyString() => _document.ToString();
    }
}
