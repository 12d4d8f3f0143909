using Xunit;

// The program keeps its settings, windows and script state in static classes, and a test may
// change the process's time zone; the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
