// The tests share one Windows Forms (X11) driver, the program-wide logs and the scanner registry
// folder: they run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
