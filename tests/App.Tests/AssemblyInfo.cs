// The app keeps shared state in statics (Features, Transformers.Instance, the current project
// user permissions), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
