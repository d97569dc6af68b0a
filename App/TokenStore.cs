/*
 * Holds a token endpoint response plus locally added email, verifier, roles and receipt time; the
 * stopwatch is not serialized, so StartExpiry must run before ExpiresWithin.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

public class TokenStore
{
    public string token_type;
    public string scope;
    public int expires_in;
    public int ext_expires_in;
    public string access_token;
    public string refresh_token;
    public string id_token;
    public string code_verifier;
    public string email;
    public string[] roles;
    public DateTime date_received;

    [JsonIgnore] private Stopwatch _stopwatch;
    [JsonIgnore]
    private int AgeInSeconds => (int)(_stopwatch.ElapsedMilliseconds * 0.001);

    public void StartExpiry()
    {
        _stopwatch = Stopwatch.StartNew();
    }

    public bool ExpiresWithin(int seconds)
    {
        // With expires_in 3600 and an age of 3550 seconds, 50 remain, so ExpiresWithin(60) is
        // true.
        return expires_in - AgeInSeconds <= seconds;
    }

    public bool Valid()
    {
        return !string.IsNullOrEmpty(token_type) &&
               !string.IsNullOrEmpty(refresh_token) &&
               !string.IsNullOrEmpty(access_token) &&
               expires_in > 0;
    }

    public bool CanRenew()
    {
        // Compares local calendar dates only: a token received at 23:59 is not renewable at 00:01.
        return date_received.Date == DateTime.Now.Date;
    }
}
