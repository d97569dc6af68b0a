/*
 * Converts strings to and from a URL-safe Base64 form of their UTF-8 bytes, with '-' and '_' in
 * place of '+' and '/'. The '=' padding is kept. It also percent-escapes strings of any length.
 */
using System;
using System.Text;

namespace VALVIDEX.Utility {
    public static class UrlEncoding {
        public static string Base64Decode(string base64EncodedData) {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData.Replace('_', '/')
                .Replace('-', '+'));
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string Base64Encode(string text) {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Replace('/', '_')
                .Replace('+', '-');
        }

        public static string UrlEncode(string input) {
            if (input == null) {
                throw new ArgumentNullException(nameof(input));
            }

            // Each EscapeDataString call gets at most 32766 characters; for example, 70000
            // characters go out as 32766, 32766 and 4468.
            const int limit = 32766;

            if (input.Length <= limit) {
                return Uri.EscapeDataString(input);
            }
            
            var builder = new StringBuilder(input.Length * 2);
            var index = 0;
            
            while (index < input.Length) {
                var length = Math.Min(input.Length - index, limit);
                var subString = input.Substring(index, length);
                builder.Append(Uri.EscapeDataString(subString));
                index += subString.Length;
            }

            return builder.ToString();
        }
    }
}
