/*
 * Uploading a local file through ProjectFileUploader sends its bytes to an in-memory cloud and,
 * when the upload succeeds, ProjectModelsController adds a matching model to ProjectModels. An
 * archive event sent through the same api then marks that model archived. A second controller,
 * given a view service over the first api's event store, rebuilds the list with the model still
 * archived. A failed upload leaves both the model list and the event store empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>Project files: uploading a local file lists it among the project models.</summary>
public class ProjectFileTests
{
    /// <summary>
    /// Records every upload and reports the outcome chosen by Succeeds; its downloads do nothing.
    /// </summary>
    class Cloud : ICloudFilesApi
    {
        /// <summary>
        /// When false, onComplete receives false with the message "denied".
        /// </summary>
        public bool Succeeds = true;
        public readonly List<(string Bucket, string Key, byte[] Data)> Uploads = new();
        public void DownloadBuffer(string bucketKey, string objectKey, Action<byte[]> success, ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null, CancellationToken cancellationToken = default) { }
        public void DownloadFile(string bucketKey, string objectKey, string filePath, Action success, ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null, CancellationToken cancellationToken = default) { }
        public void UploadFileData(string bucketKey, string objectKey, byte[] data, Action<bool, string> onComplete)
        {
            Uploads.Add((bucketKey, objectKey, data));
            // onComplete runs inside this call rather than later, so the uploader gets the outcome
            // before UploadFileData returns.
            onComplete(Succeeds, Succeeds ? "" : "denied");
        }
    }

    /// <summary>
    /// Answers IMainToken calls: GetUserId gives "user-1", and any other member gives null.
    /// </summary>
    public class User : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => method.Name == nameof(IMainToken.GetUserId) ? "user-1" : null;
    }

    /// <summary>
    /// Both tests use project "p1"; the error callback rethrows, so an api error fails the test.
    /// </summary>
    static EventSourcingApi NewApi(IEventService events, IViewService view)
        => new EventSourcingApi(events, view, new EventCallbacks(), e => throw e, new ProjectStringGuid("p1"));

    static string LocalFile(string name)
    {
        // A fresh directory per call keeps the file name as given (e.g. "site.ifc") without
        // clashing with earlier runs.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "ISO-10303-21;");
        return path;
    }

    [Fact]
    public void AnUploadedFileIsListedAmongTheProjectModelsAndArchivingItIsReplayed()
    {
        Features.Application.Level = FeatureLevel.Full;
        var events = new FakeEventService();
        var api = NewApi(events, new FakeViewService());
        var models = new ProjectModels();
        using var controller = new ProjectModelsController(api, models);
        var cloud = new Cloud();

        new ProjectFileUploader(cloud, api, DispatchProxy.Create<IMainToken, User>()).UploadFiles(new[] { LocalFile("site.ifc") });

        var model = Assert.Single(models);
        Assert.Equal("site.ifc", model.Name);
        Assert.Equal("user-1", model.Data.UploadedBy);
        Assert.Equal((ProjectFileUploader.BucketKey, model.Data.ObjectKey), (cloud.Uploads[0].Bucket, cloud.Uploads[0].Key));
        // The object key is the guid's first eight characters, a hyphen and the file name, e.g.
        // "0123abcd-site.ifc".
        Assert.Equal(model.Data.Guid.Substring(0, 8) + "-site.ifc", model.Data.ObjectKey);
        Assert.Equal(model.Data.ObjectKey, ProjectFileSourceData.GuidToData[model.Data.Guid].ObjectName);

        api.SendEvent(model.Data.Guid, new ProjectFileArchiveData(model.Data.Guid, true), null, null);
        Assert.True(model.IsArchived);

        // Another program rebuilds the list from the stored events.
        var replayed = new ProjectModels();
        // This view service reads the first api's stored events, so the new controller fills
        // replayed from them.
        using var other = new ProjectModelsController(NewApi(new FakeEventService(), new FakeViewService(events.Store)), replayed);
        Assert.True(replayed.TryGetModel(model.Data.Guid, out var copy) && copy.IsArchived);
    }

    [Fact]
    public void AFailedUploadAnnouncesNothing()
    {
        Features.Application.Level = FeatureLevel.Full;
        var events = new FakeEventService();
        var api = NewApi(events, new FakeViewService());
        var models = new ProjectModels();
        using var controller = new ProjectModelsController(api, models);

        new ProjectFileUploader(new Cloud { Succeeds = false }, api, DispatchProxy.Create<IMainToken, User>()).UploadFile(LocalFile("site.ifc"));

        Assert.Empty(models);
        Assert.Empty(events.Store);
    }
}
