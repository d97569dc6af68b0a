/*
 * Checks text-field strings: one rejects input made only of minus signs and dots, and the others
 * parse the text and compare it with a threshold, returning false when parsing fails.
 */
using UnityEngine;

public static class InputFieldUtility
{
  public static bool IsNumberInputValid(string input)
  {
    if (string.IsNullOrEmpty(input))
    {
      return false;
    }

    var result = true;
    // Trim strips those characters from both ends, so a length of 0 means nothing else was
    // present: "-." is rejected and "-3" is kept.
    if (input.Trim(TrimCheck).Length == 0)
    {
      result = false;
    }

    return result;
  }

  public static bool IsGreaterThanOrEqualToFloat(this string input, float threshold)
  {
    return float.TryParse(input, out var result)
      && result >= threshold;
  }

  public static bool IsGreaterThanFloat(string input, float threshold)
  {
    return float.TryParse(input, out var result)
      && result > threshold;
  }
    
  public static bool IsGreaterThanOrEqualToInt(this string input, int threshold)
  {
    return int.TryParse(input, out var result)
      && result >= threshold;
  }
  
  private static readonly char[] TrimCheck = { '-', '.' };
}
