using Xunit;

// The add-in keeps one shared database connection (AppCore.BdMelvilia) and static state, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
