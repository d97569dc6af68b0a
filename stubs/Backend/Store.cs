// Stand-in for the app's backend and the outside services it calls: the storage behind it. Everything
// the server is sent lives here under a path-like key, in memory, and also as files under the data
// folder when the DataDir setting names one (loaded back at start): a key's parts are folders and its
// file, the file's name ending in '!', which no escaped part does, so a key can lie under another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

public class Store
{
    readonly Dictionary<string, byte[]> Items = new();
    readonly string Dir;
    public readonly object Lock = new();

    public Store(string dir)
    {
        Dir = string.IsNullOrWhiteSpace(dir) ? null : Path.GetFullPath(dir);
        if (Dir == null || !Directory.Exists(Dir)) return;
        foreach (var file in Directory.EnumerateFiles(Dir, "*", SearchOption.AllDirectories))
        {
            var key = string.Join('/', Path.GetRelativePath(Dir, file).TrimEnd('!').Split(Path.DirectorySeparatorChar).Select(Uri.UnescapeDataString));
            Items[key] = File.ReadAllBytes(file);
        }
    }

    string FileOf(string key) => Path.Combine(new[] { Dir }.Concat(key.Split('/').Select(s =>
        s.Trim('.').Length == 0 ? s.Replace(".", "%2E") : Uri.EscapeDataString(s))).ToArray()) + "!";

    public byte[] Get(string key) { lock (Lock) return Items.TryGetValue(key, out var v) ? v : null; }

    public void Put(string key, byte[] value)
    {
        lock (Lock)
        {
            Items[key] = value;
            if (Dir == null) return;
            var file = FileOf(key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, value);
        }
    }

    public bool Delete(string key)
    {
        lock (Lock)
        {
            if (Dir != null) File.Delete(FileOf(key));
            return Items.Remove(key);
        }
    }

    public List<string> Keys(string prefix) { lock (Lock) return Items.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(k => k, StringComparer.Ordinal).ToList(); }

    public T Read<T>(string key, T fallback) { var v = Get(key); return v == null ? fallback : JsonSerializer.Deserialize<T>(v, Json.Options); }
    public void Write<T>(string key, T value) => Put(key, JsonSerializer.SerializeToUtf8Bytes(value, Json.Options));
    public JsonNode Node(string key) { var v = Get(key); return v == null ? null : JsonNode.Parse(v); }
}

public static class Json
{
    /// <summary>Names are written as declared (the client classes use their own casing) and read in any case.</summary>
    public static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };
}

/// <summary>Unsigned JWTs (alg none) and the small signatures of the stand-in's own links.</summary>
public static class Tokens
{
    static readonly byte[] Secret = RandomNumberGenerator.GetBytes(32);

    public static string B64(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    public static byte[] UnB64(string s) { s = s.Replace('-', '+').Replace('_', '/'); return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')); }

    /// <summary>The token holds only the user's email: no licence, policy or expiry claims.</summary>
    public static string Jwt(string email) =>
        B64(Encoding.UTF8.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}")) + "." +
        B64(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["email"] = email })) + ".";

    /// <summary>The email claim of a bearer JWT, or null.</summary>
    public static string EmailOf(string authorization)
    {
        var parts = (authorization ?? "").Replace("Bearer ", "").Trim().Split('.');
        if (parts.Length < 2) return null;
        try { return JsonNode.Parse(UnB64(parts[1]))?["email"]?.GetValue<string>(); }
        catch (Exception) { return null; }
    }

    public static string Random() => B64(RandomNumberGenerator.GetBytes(24));
    public static string Sha256(string s) => B64(SHA256.HashData(Encoding.ASCII.GetBytes(s)));
    public static string Sign(string text) => B64(HMACSHA256.HashData(Secret, Encoding.UTF8.GetBytes(text)));
}
