// The tests share one simulated FF device (the nifb stand-in lives once per process).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
