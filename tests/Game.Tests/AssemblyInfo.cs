using Xunit;

// The code keeps static state (singletons, the engine's scene), so the test classes share one
// collection and run one at a time.
[CollectionDefinition("Engine")]
public class EngineCollection { }
