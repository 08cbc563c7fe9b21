/// <summary>
/// Object kinds set on ObjectTable rows: Placemark is 0 and Object3D is 1.
/// </summary>
public enum ObjectType
{
    Placemark,
    Object3D
}
