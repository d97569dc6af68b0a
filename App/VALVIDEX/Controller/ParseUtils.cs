/*
 * Unwraps a nullable struct, giving the type's default value when it has none.
 */
namespace VALVIDEX.Controller
{
    using System.Collections.Generic;

    public class ParseUtils
    {
        public static T SafeValue<T>(T? value)  where T: struct
        {
            return value.GetValueOrDefault();
        }
    }
}
