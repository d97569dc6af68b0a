/*
 * Library resource record holding identity, categorisation and model and thumbnail file names,
 * plus nested types for capacity, cost, fuel, drive train and animations. Animations are
 * ResourceAnimationInfo entries keyed by clip name. For stepped animations, ResourceAnimationSteps
 * maps a step index to a normalized time between 0 and 1. ResourceAnimationState stores a named
 * preset of slider values, which it can compare with the current normalized times or expand into
 * them. Object-valued properties create an empty instance on first read, so they never return
 * null, while GetAnimation and GetAnimationState read the backing fields and return null when
 * nothing is loaded.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TELSANIA.Constants;

namespace TELSANIA.Resources
{
	public class ResourceData : FileLibraryItem, ISelectable, IHasTags
	{
		public class ResourceAnimationInfo
		{
			public string AnimationClip;

			public float Min;

			public float Max;

			public ResourceUnit Unit;

			public ResourceAnimationSteps Steps;

			private ResourceAnimationInfo()
			{
			}

			public ResourceAnimationInfo(string animationClip, float min, float max, ResourceUnit unit, ResourceAnimationSteps steps)
			{
				AnimationClip = animationClip;
				Min = min;
				Max = max;
				Unit = unit;
				Steps = steps;
			}

			/// <summary>
			/// Needs at least two names, because GetNormalizedTime divides by Count - 1 and a
			/// single name would make it divide by zero.
			/// </summary>
			public bool HasSteps
			{
				get
				{
					if (Steps != null && Steps.Names != null)
					{
						return Steps.Names.Count >= 2;
					}
					return false;
				}
			}
		}

		public class ResourceAnimationState
		{
			public string Name;

			public List<string> AnimationNames;

			public List<float> SliderValues;

			/// <summary>
			/// True only when every animation in the state has a current value that matches its
			/// stored slider value within 0.0001. A null or empty currentValues, or any missing
			/// name, gives false.
			/// </summary>
			public bool IsCurrentState(Dictionary<string, float> currentValues, ResourceData resource)
			{
				if (currentValues.IsNullOrEmpty())
				{
					return false;
				}
				for (int i = 0; i < AnimationNames.Count; i++)
				{
					string animationName = AnimationNames[i];
					if (!currentValues.TryGetValue(animationName, out var value))
					{
						return false;
					}
					ResourceAnimationInfo animation = resource.GetAnimation(animationName);
					if (animation != null && animation.HasSteps)
					{
						// Current values are normalized times, but stepped slider values are step
						// indexes, so the value is scaled back first: with 5 steps, 0.5 becomes
						// 0.5 * 4 = 2.
						value *= animation.Steps.Count - 1;
					}
					// SliderValues must be at least as long as AnimationNames here, whereas
					// GetValues stops at the shorter of the two lists.
					if (!Approximately(SliderValues[i], value))
					{
						return false;
					}
				}
				return true;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public static bool Approximately(float a, float b)
			{
				float difference = b - a;
				return ((difference >= 0f) ? difference : (0f - difference)) < 0.0001f;
			}

			/// <summary>
			/// Writes this state's values into the dictionary and overwrites existing entries with
			/// the same names. A stepped slider value is truncated to an integer step and then
			/// converted, so with 5 steps a value of 3 becomes 3 / 4 = 0.75.
			/// </summary>
			public void GetValues(ResourceData resource, Dictionary<string, float> animationNameToNormalizedTime)
			{
				if (AnimationNames == null || SliderValues == null)
				{
					return;
				}
				int count = Math.Min(AnimationNames.Count, SliderValues.Count);
				for (int i = 0; i < count; i++)
				{
					string animationName = AnimationNames[i];
					float normalizedTime = SliderValues[i];
					// Without a resource, slider values are copied unchanged and treated as
					// normalized times.
					if (resource != null)
					{
						ResourceAnimationInfo animation = resource.GetAnimation(animationName);
						if (animation != null && animation.HasSteps)
						{
							normalizedTime = animation.Steps.GetNormalizedTime((int)normalizedTime);
						}
					}
					animationNameToNormalizedTime[animationName] = normalizedTime;
				}
			}
		}

		[Serializable]
		public class ResourceAnimationSteps
		{
			public List<string> Names;

			public int Count => Names.Count;

			public string this[int index]
			{
				get
				{
					return Names[index];
				}
				set
				{
					Names[index] = value;
				}
			}

			/// <summary>
			/// A non-empty list is padded with nulls up to two names, so HasSteps becomes true; a
			/// null or empty list is left as it is.
			/// </summary>
			public void Validate()
			{
				if (Names != null && Names.Count > 0)
				{
					while (Names.Count < 2)
					{
						Names.Add(null);
					}
				}
			}

			public float GetNormalizedTime(int index)
			{
				// Step 0 maps to 0 and the last step maps to 1; with 3 steps, index 1 gives 1 / 2
				// = 0.5.
				return (float)index / (Count - 1);
			}

			public string GetName(float normalizedTime)
			{
				return GetName(IndexOf(normalizedTime));
			}

			public string GetName(int index)
			{
				return GetName(Names, index);
			}

			/// <summary>
			/// An out-of-range index, a null list or a null or empty name all fall back to the
			/// index as text, so every step has a displayable name.
			/// </summary>
			public static string GetName(List<string> stepNames, int index)
			{
				if (stepNames == null || index < 0 || index >= stepNames.Count)
				{
					return index.ToString();
				}
				string name = stepNames[index];
				if (!string.IsNullOrEmpty(name))
				{
					return name;
				}
				return index.ToString();
			}

			/// <summary>
			/// Compares names case-insensitively, including the index-as-text fallbacks from
			/// GetName, so "2" finds an unnamed third step. Otherwise the text is parsed as a
			/// normalized time and rounded to a step, and -1 is returned if neither works.
			/// </summary>
			public int IndexOf(string text)
			{
				for (int i = 0; i < Names.Count; i++)
				{
					if (string.Compare(GetName(i), text, ignoreCase: true) == 0)
					{
						return i;
					}
				}
				if (float.TryParse(text, out var result))
				{
					return IndexOf(result);
				}
				return -1;
			}

			public int IndexOf(float normalizedTime)
			{
				return IndexOf(Names, normalizedTime);
			}

			public static int IndexOf(List<string> stepNames, float normalizedTime)
			{
				return IndexOf(stepNames.Count, normalizedTime);
			}

			public static int IndexOf(int stepCount, float normalizedTime)
			{
				if (stepCount != 0)
				{
					// Rounds to the nearest step, with halves rounded away from zero. With 3
					// steps, 0.25 gives 0.5 and then step 1, while 0.2 gives 0.4 and then step 0.
					// A step count of 0 gives -1.
					return (int)Math.Round(normalizedTime * (stepCount - 1), 0, MidpointRounding.AwayFromZero);
				}
				return -1;
			}
		}

		public class ResourceCapacity
		{
			public float Count;

			public string UoM;

			public ResourceCapacity()
			{
			}

			public ResourceCapacity(float count, string uoM)
			{
				Count = count;
				UoM = uoM;
			}

			public string ToDisplayString()
			{
				// The unit is appended only when UnitsUtilities.IsNothing rejects it as empty; for
				// example, Count 3 with UoM "m3" gives "3 m3".
				if (!UnitsUtilities.IsNothing(UoM))
				{
					return $"{Count} {UoM}";
				}
				return $"{Count}";
			}
		}

		public class ResourceCost
		{
			public float Rate;

			public float SellRate;

			public float DayRate;

			public string UoT;

			public float PerUoM;

			public ResourceCost()
			{
			}

			public ResourceCost(float rate, float sellRate, float dayRate, string uoT, float perUoM)
			{
				Rate = rate;
				SellRate = sellRate;
				DayRate = dayRate;
				UoT = uoT;
				PerUoM = perUoM;
			}

			public string ToDisplayString()
			{
				// A non-zero PerUoM takes precedence over Rate; for example, PerUoM 12.5 with UoT
				// "hr" gives "$12.5 / hr".
				float amount = (PerUoM != 0f) ? PerUoM : Rate;
				if (!UnitsUtilities.IsNothing(UoT))
				{
					return StringFormatUtilities.ToCurrencyString(amount) + " / " + UoT;
				}
				return StringFormatUtilities.ToCurrencyString(amount) + "";
			}
		}

		public class ResourceDriveTrain
		{
			public List<string> Wheels;
		}

		public class ResourceFuel
		{
			public string FuelType;

			public float Rate;

			public string UoT;

			public ResourceFuel()
			{
			}

			public ResourceFuel(string fuelType, float rate, string uoT)
			{
				FuelType = fuelType;
				Rate = rate;
				UoT = uoT;
			}
		}

		public class ResourceUnit
		{
			public string Name;

			public string Symbol;

			public int Index;

			public ResourceUnit(string name, string symbol, int index)
			{
				Name = name;
				Symbol = symbol;
				Index = index;
			}
		}

		public const string ManifestFileName = "manifest.json";

		public string Name;

		public string Guid;

		public string Group;

		public string Discipline;

		public string Type;

		public string UoM;

		public string ModelMake;

		public bool IsArchived;

		public string ModelFileName;

		public string ThumbnailFileName;

		[JsonIgnore]
		private string[] _searchTags;

		private VBColor32 _disciplineColor;

		private ResourceCapacity _capacity;

		private ResourceCost _cost;

		private ResourceFuel _fuel;

		private List<ResourceAnimationInfo> _animations;

		private List<ResourceAnimationState> _animationStates;

		private ResourceDriveTrain _driveTrain;

		[JsonIgnore]
		public string[] SearchTags => _searchTags ?? (_searchTags = new string[3] { Group, Discipline, Type });

		public VBColor32 DisciplineColor
		{
			get
			{
				// Falls back to white and stores it when no color has been set.
				return _disciplineColor ?? (_disciplineColor = VBColor32.White);
			}
			set
			{
				_disciplineColor = value;
			}
		}

		public ResourceCapacity Capacity
		{
			get
			{
				return _capacity ?? (_capacity = new ResourceCapacity());
			}
			set
			{
				_capacity = value;
			}
		}

		public ResourceCost Cost
		{
			get
			{
				return _cost ?? (_cost = new ResourceCost());
			}
			set
			{
				_cost = value;
			}
		}

		public ResourceFuel Fuel
		{
			get
			{
				return _fuel ?? (_fuel = new ResourceFuel());
			}
			set
			{
				_fuel = value;
			}
		}

		public List<ResourceAnimationInfo> Animations
		{
			get
			{
				return _animations ?? (_animations = new List<ResourceAnimationInfo>());
			}
			set
			{
				_animations = value;
			}
		}

		public List<ResourceAnimationState> AnimationStates
		{
			get
			{
				return _animationStates ?? (_animationStates = new List<ResourceAnimationState>());
			}
			set
			{
				_animationStates = value;
			}
		}

		public ResourceDriveTrain DriveTrain
		{
			get
			{
				return _driveTrain ?? (_driveTrain = new ResourceDriveTrain());
			}
			set
			{
				_driveTrain = value;
			}
		}

		public int DefaultAnimationState = -1;

		public string SelectableName => Name;

		public virtual string SelectableType => "Library Resource";

		public override string ToString()
		{
			return "ResourceData(" + Name + ")";
		}

		public ResourceAnimationInfo GetAnimation(string name)
		{
			// Reads the backing field rather than Animations, so a lookup never creates an empty
			// list; the first clip whose name matches exactly is returned.
			if (_animations.IsNullOrEmpty())
			{
				return null;
			}
			foreach (ResourceAnimationInfo animation in _animations)
			{
				if (animation.AnimationClip == name)
				{
					return animation;
				}
			}
			return null;
		}

		public ResourceAnimationState GetAnimationState(string name)
		{
			if (_animationStates.IsNullOrEmpty())
			{
				return null;
			}
			foreach (ResourceAnimationState animationState in _animationStates)
			{
				if (animationState.Name == name)
				{
					return animationState;
				}
			}
			return null;
		}

		/// <summary>
		/// Yields the model path and then the thumbnail path, each joined to the item's Path with
		/// '/'.
		/// </summary>
		public override IEnumerable<string> EnumerateFiles()
		{
			yield return Path + "/" + ModelFileName;
			yield return Path + "/" + ThumbnailFileName;
		}
	}
}
