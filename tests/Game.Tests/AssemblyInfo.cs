using Xunit;

// The code keeps static state (singletons, the engine's scene), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Engine")]
public class EngineCollection { }
