/// <summary>
/// Compares a property value with a clause value, either exactly or as text containment.
/// </summary>
public enum Operations {
  Equals,
  NotEquals,
  Contains,
  DoesNotContain,
  /// <summary>
  /// Test only whether the property is present, so the clause takes no value from the value list.
  /// </summary>
  IS_DEFINED,
  IS_UNDEFINED
}
