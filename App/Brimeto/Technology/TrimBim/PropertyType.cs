namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The type of a property value. Measures, strings, doubles and dates are indices into the
    /// typed value lists of <see cref="IPropertySets"/>; booleans, integers and logicals are stored
    /// inline as the value itself. The second names are the spellings other callers use.
    /// </summary>
    public enum PropertyType : uint
    {
        Unknown = 0,
        LengthMeasure = 1,
        AreaMeasure = 2,
        VolumeMeasure = 3,
        MassMeasure = 4,
        AngleValue = 5,
        StringValue = 6,
        IntValue = 7,
        DoubleValue = 8,
        DateTimeValue = 9,
        BooleanValue = 10,
        LogicalType = 11,

        TextValue = Unknown,
        LengthType = LengthMeasure,
        AreaType = AreaMeasure,
        VolumeType = VolumeMeasure,
        MassType = MassMeasure,
        AngleType = AngleValue,
        AngleMeasure = AngleValue,
        StringType = StringValue,
        IntType = IntValue,
        DoubleType = DoubleValue,
        DateTimeType = DateTimeValue,
        DatetimeValue = DateTimeValue,
        BooleanType = BooleanValue
    }
}
