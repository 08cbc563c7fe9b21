/// <summary>
/// Kinds of entity a clip can hold.
/// </summary>
public enum ClipEntityType
{
    Placemark,
    Track,
    Object3D
}
