/*
 * Contract to queue a payload download or force one through an enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IDirectModelDownloader
{
    void QueueDownload(LoadPayload payload);
    IEnumerator ForceDownload(LoadPayload payload);
}
