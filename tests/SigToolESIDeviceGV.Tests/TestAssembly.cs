using Xunit;

// The plug-in's forms, the display stand-in and the registry are shared by the whole process:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
