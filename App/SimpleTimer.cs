/*
 * A timer struct that reads one shared Stopwatch started when the type loads and adds each running
 * interval into total. A startTime of zero marks the timer as stopped. Disposing logs the total,
 * so a using block times its body. Because it is a struct, each copy keeps its own start and
 * total.
 */
using System;

using UnityEngine;

using Diagnostics = System.Diagnostics;

public struct SimpleTimer : IDisposable
{
    public readonly static Diagnostics.Stopwatch Stopwatch = Diagnostics.Stopwatch.StartNew();
    private const string Format = "0.000";

    public static double CurrentTime => Stopwatch.Elapsed.TotalSeconds;

    public string name;
    public double startTime;
    public double total;

    public readonly bool IsRunning => startTime != 0;
    public readonly double ElapsedTime => IsRunning ? CurrentTime - startTime : double.NaN;

    public SimpleTimer(string name)
    {
        this.name = name;
        this.startTime = 0;
        this.total = 0;
    }
    

    public static SimpleTimer Start(string name = null)
    {
        return new SimpleTimer() { name = name, startTime = CurrentTime };
    }
    public void Start()
    {
        if (IsRunning) return;
        startTime = CurrentTime;
    }

    /// <summary>
    /// Unlike Stop, Restart resets the start without adding the running interval to total, so the
    /// time since the previous start is lost.
    /// </summary>
    public void Restart()
    {
        startTime = CurrentTime;
    }
    public void Stop()
    {
        if (!IsRunning) return;
        total += ElapsedTime;
        startTime = 0;
    }


    public override string ToString()
    {
        // Stops first, so printing a running timer ends its run and includes the current interval.
        Stop();
        if(!string.IsNullOrEmpty(name))
            return name + ": " + total.ToString(Format) + "s";
        else
            return total.ToString(Format) + "s";
    }

    public void Dispose()
    {
        Debug.Log(this.ToString());
    }
}
