using TELSANIA.Constants;

/// <summary>
/// Describes a callback which will create a value test as a means
/// to check whether a property value satisfies the properties needed in
/// order to infer that a model matches a given search set identity.
/// </summary>
/// <param name="propertyValue">
/// The value of the property being checked for compliance
/// in regards to the defined search set clause.
/// </param>
public delegate IValueTest ValueTestFactory(string propertyValue);
