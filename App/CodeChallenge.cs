/*
 * Creates a PKCE S256 pair: random bytes encoded as base64url form the verifier, and the base64url
 * SHA-256 hash of the verifier's ASCII bytes forms the challenge.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

public static class CodeChallenge
{
    public static readonly Random random = new Random();

    public static void Generate(int length, out string codeVerifier, out string codeChallenge)
    {
        codeVerifier = GenerateCodeVerifier(length);
        codeChallenge = GenerateCodeChallange(codeVerifier);
    }

    private static string GenerateCodeVerifier(int length)
    {
        // length counts bytes, not characters; 32 bytes encode to a 43-character verifier because
        // the encoder drops padding.
        var buffer = new byte[length];
        using (var rng = RandomNumberGenerator.Create())
            rng.GetBytes(buffer);
        return Base64UrlEncoder.Encode(buffer);
    }

    private static string GenerateCodeChallange(string codeVerifier)
    {
        var buffer = Encoding.ASCII.GetBytes(codeVerifier);

        using (var sha = SHA256.Create())
            return Base64UrlEncoder.Encode(sha.ComputeHash(buffer));
    }
}
