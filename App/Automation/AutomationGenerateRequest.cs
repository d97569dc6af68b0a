/*
 * Carries the tool name, bucket key, parameter values and output name for a generation request,
 * with v2 set by default.
 */
using System.Collections.Generic;

namespace Automation {
    public class AutomationGenerateRequest {
        public string BucketKey;
        public string ToolName;
        public Dictionary<string, object> Parameters;
        public string OutputName;
        public bool v2 = true;
    }
}
