using System;
using UnityEngine;
using Xunit;

/// <summary>LocalPrefs typed values are written through PlayerPrefs and read back from it after a restart.</summary>
public class LocalPrefsTests
{
    [Fact]
    public void TypedValuesAreWrittenToPlayerPrefsAndLoadedFromThem()
    {
        var s = Guid.NewGuid().ToString("N");

        // Set in this session: written to PlayerPrefs at once, in each type's stored form.
        LocalPrefs.Int.Get("count" + s, 1).Value = 42;
        LocalPrefs.Bool.Get("flag" + s).Value = true;
        LocalPrefs.Enum<UserEnvironment>.Get("env" + s).Value = UserEnvironment.UAT;
        Assert.Equal(42, PlayerPrefs.GetInt("count" + s));
        Assert.Equal(1, PlayerPrefs.GetInt("flag" + s));
        Assert.Equal("UAT", PlayerPrefs.GetString("env" + s));

        // After a restart the prefs start from what PlayerPrefs holds, not from their defaults.
        PlayerPrefs.SetInt("count2" + s, 42);
        PlayerPrefs.SetInt("flag2" + s, 1);
        PlayerPrefs.SetString("env2" + s, "UAT");
        PlayerPrefs.SetFloat("scale2" + s, 1.5f);
        Assert.Equal(42, LocalPrefs.Int.Get("count2" + s, 1).Value);
        Assert.True(LocalPrefs.Bool.Get("flag2" + s).Value);
        Assert.Equal(UserEnvironment.UAT, LocalPrefs.Enum<UserEnvironment>.Get("env2" + s).Value);
        Assert.Equal(1.5f, LocalPrefs.Float.Get("scale2" + s, 1f).Value);

        // A key never stored gives the default; an enum name no longer valid does too.
        PlayerPrefs.SetString("env3" + s, "GONE");
        Assert.Equal(7, LocalPrefs.Int.Get("unset" + s, 7).Value);
        Assert.Equal(UserEnvironment.DEV, LocalPrefs.Enum<UserEnvironment>.Get("env3" + s, UserEnvironment.DEV).Value);
    }
}
