using Xunit;

// The repositories keep their device and port list in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
