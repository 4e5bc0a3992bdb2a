using Xunit;

// The engine stand-in, PlayerPrefs and the game's singletons are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
