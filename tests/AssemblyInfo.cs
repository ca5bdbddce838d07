using Xunit;

// The engine's clock and LavaNet's settings are static, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
