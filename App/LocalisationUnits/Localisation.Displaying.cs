/*
 * Formats distances and areas as text in metric or imperial units, chosen from the current
 * LocalisationPrefs.Units value. DisplayDistance and DisplayArea switch on that preference and
 * pass the value to their metric or imperial variant, and each variant builds its number through
 * Format and the precomputed format strings. The MixedValue extensions wrap the two switching
 * methods for values that may be mixed or empty.
 */
using System;
using System.Collections.Generic;

namespace LocalisationUnits
{
	public static class Displaying
	{
		/// <summary>
		/// Filled once by the static constructor and only read afterwards; Format indexes it by the
		/// number of decimal places.
		/// </summary>
		private static readonly List<string> FormatStrings;
		
		static Displaying()
		{
			// Entry i holds i optional decimals, for example i = 3 gives "0.###"; 11 entries cover
			// 0 to 10 places.
			FormatStrings = new List<string> {};
			for( int i = 0; i <= 10; i++ )
				FormatStrings.Add( "0." + new string( '#', i ) );
		}


		/// <summary>
		/// Imperial and Freedom both give "ft", and any other value, including an unlisted one,
		/// gives "m"; this is the distance unit, not the area unit.
		/// </summary>
		public static string CurrentSuffix
		{
			get
			{
				switch( LocalisationPrefs.Units.Value )
				{
					case Options.Metric:
						return "m";
					case Options.Imperial:
						return "ft";
					case Options.Freedom:
						return "ft";
					default:
						return "m";
				}
			}
		}

		/// <summary>
		/// Freedom is formatted like Imperial, and an unlisted unit value falls back to metric,
		/// matching CurrentSuffix.
		/// </summary>
		public static string DisplayDistance( double metres, int decimalPlaces = 5 )
		{
			switch( LocalisationPrefs.Units.Value )
			{
				case Options.Metric:
					return DisplayDistanceMetric( metres, decimalPlaces );
				case Options.Imperial:
					return DisplayDistanceImperial( metres, decimalPlaces );
				case Options.Freedom:
					return DisplayDistanceImperial( metres, decimalPlaces );
				default:
					return DisplayDistanceMetric( metres, decimalPlaces );
			}
		}
		public static string DisplayDistanceMetric( double metres, int decimalPlaces = 5 )
		{
			return Format( metres, decimalPlaces ) + "m";
		}
		public static string DisplayDistanceImperial( double metres, int decimalPlaces = 5 )
		{
			// The sign is taken out so Floor and % work on a non-negative length, and the minus is
			// added back as text.
			int sign = Math.Sign( metres );
			metres *= sign;
			
			// 1 m is 39.37 in, which gives 3ft 3.37008in.
			double inches = metres / Constants.MetresPerInch;
			// Example: -2 m gives sign -1 and 78.7402 in, so 6 feet and a 6.74016 in remainder,
			// shown as "-6ft 6.74016in".
			int feet = (int)Math.Floor( inches / 12d );
			float remainingInches = (float) ( inches % 12d );

			string value = string.Empty;
			if( sign <= -1 )
				value += "-";

			// With zero whole feet nothing is written here, so 0.5 m shows only its inches.
			if( feet > 0 )
				value += $"{feet}ft";

			// Remainders below 0.0005 in are dropped; if there are no whole feet either, the
			// result is "0ft".
			if( remainingInches >= 0.0005 )
			{
				if( feet > 0 )
					value += " ";
				value += Format( remainingInches, decimalPlaces ) + "in";
			}
			else if( feet == 0 )
				value += $"{feet}ft";
			
			return value;
		}

		public static string DisplayArea( double metresSquared, int decimalPlaces = 5 )
		{
			switch( LocalisationPrefs.Units.Value )
			{
				case Options.Metric:
					return DisplayAreaMetric( metresSquared, decimalPlaces );
				case Options.Imperial:
					return DisplayAreaImperial( metresSquared, decimalPlaces );
				case Options.Freedom:
					return DisplayAreaImperial( metresSquared, decimalPlaces );
				default:
					return DisplayAreaMetric( metresSquared, decimalPlaces );
			}
		}
		public static string DisplayAreaMetric( double metresSquared, int decimalPlaces = 5 )
		{
			return Format( metresSquared, decimalPlaces ) + "m²";
		}
		public static string DisplayAreaImperial( double metresSquared, int decimalPlaces = 5 )
		{
			// 1 m² is 10.7639 ft², so 2 m² shows as 21.5278ft².
			return Format( metresSquared * Constants.SquareFeetPerSquareMetre, decimalPlaces ) + "ft²";
		}

		/// <summary>
		/// The "#" places drop trailing zeros, so 2.50 with 5 places gives "2.5" and 3 gives "3";
		/// the decimal separator follows the current culture.
		/// </summary>
		public static string Format( double value, int decimalPlaces )
		{
			// More than 10 places is capped at 10; negative values are not handled.
			decimalPlaces          = Math.Min( decimalPlaces, FormatStrings.Count - 1 );
			string formatString    = FormatStrings[ decimalPlaces ];
			return value.ToString( formatString );
		}
		public static string ToDistanceString( this MixedValue<double> mixed, int decimalPlaces = 5 )
		{
			// Mixed values show "~", and an empty value gives null.
			return !mixed.IsMixed ? !mixed.HasValue ? null : DisplayDistance( mixed.Value, decimalPlaces ) : "~";
		}
		public static string ToDistanceString( this MixedValue<float> mixed, int decimalPlaces = 5 )
		{
			return !mixed.IsMixed ? !mixed.HasValue ? null : DisplayDistance( mixed.Value, decimalPlaces ) : "~";
		}
		/// <summary>
		/// The area versions follow the same mixed and empty rules as the distance ones.
		/// </summary>
		public static string ToAreaString( this MixedValue<double> mixed, int decimalPlaces = 5 )
		{
			return !mixed.IsMixed ? !mixed.HasValue ? null : DisplayArea( mixed.Value, decimalPlaces ) : "~";
		}
		public static string ToAreaString( this MixedValue<float> mixed, int decimalPlaces = 5 )
		{
			return !mixed.IsMixed ? !mixed.HasValue ? null : DisplayArea( mixed.Value, decimalPlaces ) : "~";
		}
	}
}
