/*
 * Declares queued conversion and download of a model payload. Convert is an enumerator that
 * reports its outcome through a shared Reference<bool>.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface ISvfModelDownloader
{
    void QueueConvertAndDownload(LoadPayload payload);
    IEnumerator Convert(LoadPayload payload, SvfConversionRequest conversion, Reference<bool> success);
}
