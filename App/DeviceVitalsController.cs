/*
 * Fills the device section of the vitals view once and keeps the vitals section current by polling
 * memory and frame-rate readings once per second on a coroutine. Setup creates each vital row and
 * adds a setter for it to the Update delegate, so each tick refreshes all four rows in one call.
 * Polling starts in the constructor and stops on Dispose.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Updates values when appropriate in the view.
/// </summary>
public class DeviceVitalsController : IDisposable
{
    private readonly ICoroutineRunner CoroutineHost;
    private readonly IDeviceVitalsView View;
    private readonly Action Update;
    private Coroutine _updateCoroutine;

    private const float PollingTime = 1f;

    public DeviceVitalsController(ICoroutineRunner coroutineHost, IDeviceVitalsView view)
    {
        CoroutineHost = coroutineHost;
        View = view;

        SetUpDeviceInfo();
        // Passing the field by ref lets SetUpVitals combine its setters into the readonly Update,
        // which only the constructor may assign.
        SetUpVitals(ref Update);

        OnViewShow();
    }

    public void Dispose()
    {
        OnViewHide();
    }

    private void OnViewShow()
    {
        // Stopping first ensures a second call does not leave two polling loops running.
        StopRoutine();
        _updateCoroutine = CoroutineHost.StartCoroutine(UpdateVitalsCo());
    }

    private void OnViewHide()
    {
        StopRoutine();
    }

    private void StopRoutine()
    {
        // The host is only asked to stop the coroutine while it is neither null nor destroyed.
        if (!CoroutineHost.IsNullOrDestroyed())
        {
            CoroutineHost.StopCoroutine(ref _updateCoroutine);
        }
    }

    #region Setup
    private void SetUpDeviceInfo()
    {
        View.AddDeviceItem("Device Model", SystemInfo.deviceModel);
        View.AddDeviceItem("Operating System", SystemInfo.operatingSystem);
        View.AddDeviceItem("Graphics Device", SystemInfo.graphicsDeviceName);
        View.AddDeviceItem("Graphics Memory Capacity", $"{SystemInfo.graphicsMemorySize}MB");
        View.AddDeviceItem("Processor Type", SystemInfo.processorType);
        View.AddDeviceItem("Processor Count", SystemInfo.processorCount.ToString());
        View.AddDeviceItem("Ram Capacity", $"{SystemInfo.systemMemorySize}MB");
    }

    private void SetUpVitals(ref Action update)
    {
        var tRamItem = View.AddVitalItem("Total Allocated Memory", GetTotalAllocatedRAM());
        update += () =>
        {
            tRamItem.SetValue(GetTotalAllocatedRAM());
        };

        var uRamItem = View.AddVitalItem("Total Unused Reserved Memory", GetUnusedReservedRAM());
        update += () =>
        {
            uRamItem.SetValue(GetUnusedReservedRAM());
        };

        var rRamItem = View.AddVitalItem("Total Reserved Memory", GetTotalReservedRAM());
        update += () =>
        {
            rRamItem.SetValue(GetTotalReservedRAM());
        };

        var fpsItem = View.AddVitalItem("Frames Per Second", GetFPS());
        update += () =>
        {
            fpsItem.SetValue(GetFPS());
        };
    }

    #endregion Setup

    private IEnumerator UpdateVitalsCo()
    {
        while (true)
        {
            Update();
            yield return new WaitForSeconds(PollingTime);
        }
    }

    private string GetFPS()
    {
        // Unscaled delta time keeps the reading independent of time scale. Decimals grow as the
        // rate falls: 0.016 s gives 62.5, shown as "62"; 0.2 s gives "5.0"; and 0.5 s gives
        // "2.00".
        float fps = 1 / Time.unscaledDeltaTime;
        if (fps >= 10f)
        {
            return ((int)fps).ToString();
        }
        else if (fps > 3f)
        {
            return fps.ToString("0.0");
        }
        else
        {
            return fps.ToString("0.00");
        }
    }

    private string GetTotalAllocatedRAM()
    {
        // Integer division by 1024 * 1024 truncates to whole megabytes, so 1.5 MB of allocations
        // reads as "1MB".
        return $"{Profiler.GetTotalAllocatedMemoryLong() / (1024 * 1024)}MB";
    }

    private string GetTotalReservedRAM()
    {
        return $"{Profiler.GetTotalReservedMemoryLong() / (1024 * 1024)}MB";
    }

    private string GetUnusedReservedRAM()
    {
        return $"{Profiler.GetTotalUnusedReservedMemoryLong() / (1024 * 1024)}MB";
    }
}
