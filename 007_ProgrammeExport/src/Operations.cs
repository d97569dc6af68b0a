/// <summary>
/// Compares a property value with a clause value, either exactly or as text containment.
/// </summary>
public enum Operations {
  Equals,
  NotEquals,
  Contains,
  DoesNotContain
}
