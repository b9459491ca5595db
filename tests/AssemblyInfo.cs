using Xunit;

// The program's service locator (InstanceFactory) is one static store: the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
