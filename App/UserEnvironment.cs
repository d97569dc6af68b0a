/// <summary>
/// Enumerates four environment values in the order PROD, UAT, DEV, LCL.
/// </summary>
public enum UserEnvironment { PROD, UAT, DEV, LCL }
