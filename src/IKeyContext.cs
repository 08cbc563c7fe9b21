/// <summary>
/// An entity that can be a key point of a clip.
/// </summary>
public interface IKeyContext : IEntityClipContext
{
    SegmentType SegmentType { get; set; }
}
