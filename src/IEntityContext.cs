public interface IEntityContext
{
    IEntityTable Table { get; }

    /// <summary>
    /// Where the entity is; an entity with no place returns default, which is not IsValid().
    /// </summary>
    GeoPoint GetCoordinate();
}
