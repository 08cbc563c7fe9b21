using Xunit;

// Tests that touch the Unity host's static state run one at a time.
[CollectionDefinition("Host", DisableParallelization = true)]
public class HostCollection
{
}
