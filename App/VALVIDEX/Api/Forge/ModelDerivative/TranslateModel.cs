/*
 * Starts a model translation job by posting a job description for one model to the three-legged
 * singleton and passing back the raw response dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALVIDEX.Api.Forge.ModelDerivative
{
    public class TranslateModel
    {
        private const string Url = "https://developer.api.autodesk.com/modelderivative/v2/designdata/job";
        
        private readonly string _encodedId;

        public TranslateModel(string modelId)
        {
            // The model id is Base64-encoded once here and sent as the input urn.
            _encodedId = Utility.UrlEncoding.Base64Encode(modelId);
        }
        
        public void MakeRequest(System.Action<Dictionary<string, object>> onComplete)
        {
            // Serializes as
            // {"input":{"urn":id},"output":{"formats":[{"type":"SVF","views":["3d"]}]}}, asking
            // for a single SVF output with 3D views.
            var requestBody = new Dictionary<string, object>
            {
                { "input", new Dictionary<string, object>{{"urn", _encodedId}}},
                {
                    "output", new Dictionary<string, object>
                    {
                        {
                            "formats", new List<Dictionary<string, object>>
                            {
                                new()
                                {
                                    {"type", "SVF"},
                                    {"views", new[] { "3d"}}
                                }
                            }
                        }
                    }
                }
            };

            // No error handler is passed, so only a successful response reaches onComplete.
            ThreeLeggedForgeApi.Instance.Post(Url, requestBody, onComplete);
        }
    }
}
