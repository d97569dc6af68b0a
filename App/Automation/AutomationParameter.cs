/*
 * Describes one input parameter of an automation definition as read from and written to JSON, with
 * its value type resolved from the "type" field. Extension methods on the parameter type give a
 * default value string and build a display label whose unit suffix depends on the user's unit
 * system.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TELSANIA.Constants;
using LocalisationUnits;

namespace Automation
{
    public class AutomationParameter
    {
        public static readonly List<string> UnitsOptions = new(UnitsOfMeasure.Options);

        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("display_name")]
        public string DisplayName { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("unit")]
        public string Units { get; set; }
        
        [JsonProperty("options")]
        public List<string> Options { get; set; }

        [JsonIgnore]
        public AutomationParameterType Type { get; set; }
        
        /// <summary>
        /// Used only by JSON: reading tries exact enum names first, then the aliases below, and
        /// writing emits the enum name. So "Number" and "float" both become Float, and an unknown
        /// string throws during deserialization.
        /// </summary>
        [Obsolete]
        [JsonProperty("type")] 
        private string SerializedType
        {
            get => Type.ToString();
            set
            {
                if (Enum.TryParse(value, out AutomationParameterType type))
                {
                    Type = type;
                    return;
                }

                Type = value switch
                {
                    "Number" or "float" => AutomationParameterType.Float,
                    "string" => AutomationParameterType.String,
                    "int" => AutomationParameterType.Int,
                    "options" => AutomationParameterType.Options,
                    _ => throw Unhandled.GetUnhandledException(value)
                };
            }
        }

        public AutomationParameter Clone()
        {
            return new AutomationParameter
            {
                Name = Name,
                DisplayName = DisplayName,
                Description = Description,
                Units = Units,
                Type = Type,
                Options = Options != null ? new List<string>(Options) : null
            };
        }

        public override string ToString()
        {
            return $"{GetType()}(" 
                   + $"Name={Name}, " 
                   + $"DisplayName={DisplayName}, "
                   + $"Description={Description}, "
                   + $"Units={Units}, "
                   + $"Options={Options.DeepToString(", ")})";
        }
    }

    public static class AutomationParameterTypeExtensions
    {
        public static string GetDefaultValueString(this AutomationParameterType type)
        {
            // Numeric types default to "0"; every other type, including values outside the listed
            // ones, to an empty string.
            return type switch
            {
                AutomationParameterType.Int or AutomationParameterType.Float => "0",
                AutomationParameterType.String or AutomationParameterType.Options => "",
                _ => ""
            };
        }

        public static bool IsMetres(this AutomationParameterType type, string units)
        {
            // Only a Float in "ln m" or "Metres" counts as metres.
            return type is AutomationParameterType.Float && units is "ln m" or "Metres";
        }

        public static string GetLabelForUnits(this AutomationParameterType type, string label, string units)
        {
            LocalisationUnits.Options unitSystem = LocalisationPrefs.Units.Value;
            bool imperial = unitSystem is LocalisationUnits.Options.Imperial or
                LocalisationUnits.Options.Freedom;
            
            // Metre values under Imperial or Freedom get " (ft in)" instead of their unit;
            // otherwise any non-blank unit is appended. Label "Width" with "Metres" gives "Width
            // (ft in)" under Imperial and "Width (Metres)" otherwise.
            if (IsMetres(type, units) && imperial)
            {
                label += " (ft in)";
            }
            else if (!string.IsNullOrWhiteSpace(units))
            {
                label += $" ({units})";
            }
            return label;
        }
    }
}
