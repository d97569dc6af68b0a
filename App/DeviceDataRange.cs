using System;

/// <summary>
/// The period of sensor data to show, in the devices' local time, with the time zone the devices
/// report in.
/// </summary>
public struct DeviceDataRange
{
    public DateTime DeviceTimeStart;
    public DateTime DeviceTimeEnd;
    public TimeZoneInfo DeviceTimeZone;
}
