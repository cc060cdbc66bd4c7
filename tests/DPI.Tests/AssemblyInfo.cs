using Xunit;

// The core keeps static state (device registry, channel providers, the parser's type cache that
// any section's Dispose clears), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
