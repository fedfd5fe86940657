using Xunit;

// The engine stand-in and the service locator are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
