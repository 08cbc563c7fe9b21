/// <summary>
/// A clip version row: it belongs to the clip ClipTableId and is numbered within it by Order.
/// </summary>
public interface IVersionableTable
{
    int Id { get; set; }
    int ClipTableId { get; set; }
    int Order { get; set; }
}
