/// <summary>
/// An entity row; EventContext sets EventTableId and Order and matches entities by Id.
/// </summary>
public interface IEntityTable
{
    int Id { get; set; }
    int EventTableId { get; set; }
    int Order { get; set; }
    string Name { get; set; }

    IEntityTable Clone();
}
