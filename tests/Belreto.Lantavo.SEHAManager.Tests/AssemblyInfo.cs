using Xunit;

// The mediators and the current actuator are process-wide singletons: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
