/*
 * Deserializes a bare JSON array response into a typed list held in Response.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALVIDEX.Api
{
    public class ApiResponseWrapper<T>
    {
        public List<T> Response;

        public static ApiResponseWrapper<T> FromResponseString(string responseString)
        {
            if (string.IsNullOrEmpty(responseString))
            {
                return new ApiResponseWrapper<T>() {Response = new List<T>()};
            }
            // Wrapping gives the array a field name: for example "[1,2]" becomes { "Response":
            // [1,2] }.
            return JsonConvert.DeserializeObject<ApiResponseWrapper<T>>($"{{ \"Response\": {responseString} }}");
        }
    }
}
