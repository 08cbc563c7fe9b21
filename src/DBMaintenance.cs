/*
 * Exposes one maintenance call that optimizes the data file by awaiting the content service's
 * ShrinkDB.
 */
using System.Threading.Tasks;

public class DBMaintenance
{
    private readonly SqlContentService _service;
    public DBMaintenance(SqlContentService service)
    {
        _service = service;
    }

    public async Task OptimizeDataFile()
    {
        await _service.ShrinkDB();
    }
}
