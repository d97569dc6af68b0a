namespace Lorsania
{
  public static class FeatureEnforcerUnity
  {
    /// <summary>
    /// Set userEnvironment to PROD if feature is not enabled, otherwise leave unchanged
    /// </summary>
    public static void Enforce(this Feature feature, ref UserEnvironment userEnvironment)
    {
      // Any level below Full forces PROD; Full and above keep the caller's value.
      if (feature.Level < FeatureLevel.Full)
      {
        userEnvironment = UserEnvironment.PROD;
      }
    }
  }
}
