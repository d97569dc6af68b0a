using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Lorsania.Builder.Web
{
    /// <summary>
    /// The info required to make a trimbim upload trigger request
    /// </summary>
    class TrimBimUploaderTriggerRequest
    {
        /// <summary>
        /// The public URL of the Brimeto file
        /// </summary>
        public string TrimBimUrn;
        /// <summary>
        /// The model name
        /// </summary>
        public string ModelName;
        /// <summary>
        /// The brimeto token
        /// </summary>
        public string TrimBimToken;
    }
}
