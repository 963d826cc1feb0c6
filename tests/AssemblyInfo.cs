using Xunit;

// The tests share loaded assemblies and open windows on one display, so test classes run one
// after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
