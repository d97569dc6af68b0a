/// <summary>
/// Defines exactly two values, And then Or, so And is the zero default.
/// </summary>
public enum AnyOfTheseMode {
  And, Or
}
