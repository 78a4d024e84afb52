using Xunit;

// The tests drive one set of windows at a time on the runner's thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
