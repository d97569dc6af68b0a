/*
 * Loads programmes on this platform by downloading the file named in a create event and installing
 * it as the current programme inside a coroutine. At most one load runs at a time: a new load, or
 * Dispose, cancels the previous token, and the routine checks it after its first yield and after
 * the download.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VALVIDEX.Controller
{
    public class ProgrammeDataEventControllerPC : ProgrammeDataEventController
    {
        public readonly ICloudFilesApi CloudFiles;
        public readonly ICoroutineRunner Coroutines;

        public ProgrammeDataEventControllerPC(ICloudFilesApi cloudFiles, IEventSourcingApi eventSourcingApi, ICoroutineRunner coroutines) : base(eventSourcingApi)
        {
            CloudFiles = cloudFiles;
            Coroutines = coroutines;
            // Asks the event service to play the current events for the "programme" object type as
            // soon as the controller is built.
            EventSourcingApi.PlayCurrentForObjectType("programme");
        }

        public override void Dispose()
        {
            base.Dispose();
            CancelLoad();
        }

        protected override void LoadProgramme(ProgrammeCreateData programmeCreateData, bool isProgrammeRefresh, Action onSuccess)
        {
            // Cancels any load still running, so an older download cannot replace a newer
            // programme.
            CancelLoad();
            _cts = new System.Threading.CancellationTokenSource();
            Coroutines.StartCoroutine(LoadProgrammeRoutine(programmeCreateData, isProgrammeRefresh, onSuccess, _cts.Token));
        }

        private System.Threading.CancellationTokenSource _cts;

        protected override void CancelLoad()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
        
        /// <summary>
        /// The download reports failure as a null programme. Then, or if cancelled, the routine
        /// stops after OnProgrammeCreating without removing the old programme or calling onSuccess.
        /// </summary>
        private IEnumerator LoadProgrammeRoutine(ProgrammeCreateData programmeCreateData, bool isProgrammeRefresh, Action onSuccess, System.Threading.CancellationToken token)
        {
            // Yield once to allow initial cancel or state checks
            yield return null;
            if (token.IsCancellationRequested) yield break;
            
            InvokeOnProgrammeCreating(programmeCreateData);
            
            Programme newProgramme = null;
            
            yield return ProgrammeData.DownloadProgramme(
                CloudFiles, 
                programmeCreateData.BucketKey, 
                programmeCreateData.ObjectId, 
                programme => newProgramme = programme, 
                null);

            if (newProgramme == null || token.IsCancellationRequested) yield break;

            // The old programme is removed only once the new one has arrived, with the refresh
            // flag telling the base class whether this is a refresh.
            if (CurrentProgramme != null)
                RemoveCurrentProgramme(isProgrammeRefresh);
            
            CurrentProgramme = newProgramme;
            // The id from the create event replaces whatever id the downloaded file held, and
            // items are linked before the created notification is raised.
            CurrentProgramme.UniqueId = programmeCreateData.UniqueId;
            CurrentProgramme.LinkProgrammeItems();

            InvokeOnProgrammeCreated(CurrentProgramme);
            
            onSuccess?.Invoke();
        }
    }
}
