using Xunit;

// Tests share the engine stand-in's static state and the real port 7777: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
