/*
 * Finds model entities by property values. Each clause names a property, one of four
 * case-insensitive string operators and a value. An operator's position in Options picks the
 * matching test builder in Factory. A set intersects its all-of clauses, unions its any-of clauses
 * and joins the two groups by its mode. It then widens the matches to their children through the
 * properties handler and returns them in a pooled set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using Newtonsoft.Json;

public interface IValueTest
{
	/// <summary>
	/// OperatorIndex returns a position in this array and uses it directly in Factory, so the two
	/// arrays must keep the same length and order.
	/// </summary>
	public static readonly string[] Options = { "Equals", "NotEquals", "Contains", "DoesNotContain" };
	public static readonly ValueTestFactory[] Factory =
	{
		value => new ValueTestFunc(value, (valueA, valueB) => valueA.Equals(valueB, StringComparison.OrdinalIgnoreCase)),
		value => new ValueTestFunc(value, (valueA, valueB) => !valueA.Equals(valueB, StringComparison.OrdinalIgnoreCase)),
		value => new ValueTestFunc(value, (valueA, valueB) => valueA.Contains(valueB, StringComparison.OrdinalIgnoreCase)),
		value => new ValueTestFunc(value, (valueA, valueB) => !valueA.Contains(valueB, StringComparison.OrdinalIgnoreCase))
	};

	bool Test(string value);
}

public class ValueTestFunc : IValueTest
{
	public readonly string PropertyValue;
	public readonly Func<string, string, bool> Func;
	
	public ValueTestFunc(string propertyValue, Func<string, string, bool> func) { PropertyValue = propertyValue; Func = func; }

	/// <summary>
	/// The tested value goes first and the clause value second, so with Contains a tested "Concrete
	/// Wall" passes for clause value "wall".
	/// </summary>
	public bool Test(string value) => Func.Invoke(value, PropertyValue);
}

public struct PropertySearchClause
{
	public string PropertyName;
	public string Operator;
	public string PropertyValue;

	public PropertySearchClause(string propertyName, string @operator, string propertyValue)
	{
		PropertyName = propertyName;
		Operator = @operator;
		PropertyValue = propertyValue;
	}
	
	/// <summary>
	/// True only when name, operator and value are all non-blank and the operator matches an entry
	/// in Options, ignoring case.
	/// </summary>
	public readonly bool Valid() => !(string.IsNullOrWhiteSpace(PropertyName) || string.IsNullOrWhiteSpace(PropertyValue) || string.IsNullOrWhiteSpace(Operator) || !OperatorValid(Operator));
	
	public readonly IValueTest GetValueTest()
	{
		int index = OperatorIndex(Operator);
		// An unknown operator gives null rather than a test.
		if (index == -1) return null;
		return IValueTest.Factory[index].Invoke(PropertyValue);
	}
	
	public readonly EntityAttributeValue[] GetPropertyValues(IBimPropertiesHandlerCommon bimPropertiesHandler)
	{
		// An invalid clause returns null, and GetMatchingEntityIds skips null results.
		if (!Valid()) return null;

		var valueTest = GetValueTest();
		return bimPropertiesHandler.GetAttributeValuesByQualifiedPropertyNameWithValueTest(
			PropertyName,
			valueTest.Test
		);
	}

	/// <summary>
	/// The match ignores case, so "contains" resolves to 2; anything not listed gives -1.
	/// </summary>
	public static int OperatorIndex(string @operator) =>
		Array.FindIndex(IValueTest.Options, op => op.Equals(@operator, StringComparison.OrdinalIgnoreCase));

	public static bool OperatorValid(string @operator) => OperatorIndex(@operator) != -1;
}

public struct PropertySearchSet : ICloneable, IEquatable<PropertySearchSet>
{
	public PropertySearchClause[] allOfThese;
	public PropertySearchClause[] anyOfThese;

	/// <summary>
	/// Serialized under the name andOrOr.
	/// </summary>
	[JsonProperty("andOrOr")]
	public AnyOfTheseMode anyOfTheseMode;

	/// <summary>
	/// The arrays are copied so the clone can replace or edit clauses without touching the
	/// original; the clauses are structs, so each copy holds its own values.
	/// </summary>
	public readonly object Clone()
	{
		var copy = (PropertySearchSet) MemberwiseClone();
		copy.allOfThese = allOfThese?.ToArray();
		copy.anyOfThese = anyOfThese?.ToArray();
		return copy;
	}

	public override readonly bool Equals(object obj)
	{
		if (obj is PropertySearchSet set) return Equals(set);
		return false;
	}

	public readonly bool Equals(PropertySearchSet obj)
	{
		// Clause arrays are compared with ContentsAreEqual rather than by reference.
		return anyOfTheseMode == obj.anyOfTheseMode &&
		       allOfThese.ContentsAreEqual(obj.allOfThese) &&
		       anyOfThese.ContentsAreEqual(obj.anyOfThese);
	}

	public override readonly int GetHashCode() => HashCode.Combine(allOfThese, anyOfTheseMode, anyOfThese);

	public static bool operator ==(PropertySearchSet a, PropertySearchSet b) => a.Equals(b);
	public static bool operator !=(PropertySearchSet a, PropertySearchSet b) => !a.Equals(b);

	public readonly bool Valid()
	{
		// A set with no clauses in either group is invalid; otherwise every clause in both groups
		// must be valid.
		if (allOfThese.IsNullOrEmpty() && anyOfThese.IsNullOrEmpty()) return false;

		bool any = true;
		if (!allOfThese.IsNullOrEmpty())
			for (int i = 0; i < allOfThese.Length; i++)
				any &= allOfThese[i].Valid();
		if (!anyOfThese.IsNullOrEmpty())
			for (int i = 0; i < anyOfThese.Length; i++)
				any &= anyOfThese[i].Valid();

		return any;
	}
	
	public readonly HashSet<int> GetMatchingEntityIds(IBimPropertiesHandlerCommon bimPropertiesHandler)
	{
		// This pooled working set is released once children have been gathered into the result.
		var matchedKeywordEntityIds = ObjectPool.AcquireSet<int>();

		if (allOfThese?.Length > 0)
		{
			for (int i = 0; i < allOfThese.Length; i++)
			{
				var propSearchValue = allOfThese[i];
				
				if (propSearchValue.GetPropertyValues(bimPropertiesHandler) is { } propVals)
				{
					// The first all-of clause seeds the set and each later one narrows it, e.g.
					// ids {1,2,3} then {2,3,4} leave {2,3}.
					if (i == 0)
						matchedKeywordEntityIds.UnionWith(Array.ConvertAll(propVals, v => v.EntityId));
					else
						matchedKeywordEntityIds.IntersectWith(Array.ConvertAll(propVals, v => v.EntityId));
				}
			}
		}

		if (anyOfThese?.Length > 0)
		{
			var matchedAnyEntityIds = new HashSet<int>();
			
			for (int i = 0; i < anyOfThese.Length; i++)
			{
				var propSearchValue = anyOfThese[i];
				
				if (propSearchValue.GetPropertyValues(bimPropertiesHandler) is { } propVals)
				{
					matchedAnyEntityIds.UnionWith(Array.ConvertAll(propVals, v => v.EntityId));
				}
			}

			// In Or mode, or with no all-of clauses, the any-of matches are added; in any other
			// mode they narrow the all-of matches. E.g. all-of {2,3} and any-of {3,5} give {2,3,5}
			// under Or and {3} otherwise.
			if (anyOfTheseMode == AnyOfTheseMode.Or || !(allOfThese?.Length > 0))
				matchedKeywordEntityIds.UnionWith(matchedAnyEntityIds);
			else
				matchedKeywordEntityIds.IntersectWith(matchedAnyEntityIds);
		}
		
		// The result is a second pooled set, filled from the matched ids plus their children and
		// handed to the caller.
		var matchedEntityIds = ObjectPool.AcquireSet<int>();
		
		bimPropertiesHandler.RecursivelyGatherChildren(matchedKeywordEntityIds, matchedEntityIds);
		
		ObjectPool.Release(matchedKeywordEntityIds);

		return matchedEntityIds;
	}
}
