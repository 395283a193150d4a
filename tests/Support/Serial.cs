using Xunit;

// The games of the tests run one at a time: several AppDomains starting at once under Mono have been seen to
// fail to look up a loaded type.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
