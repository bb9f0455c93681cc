// Engine tests share the stand-in's one world (PlayerLoop.Reset), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
