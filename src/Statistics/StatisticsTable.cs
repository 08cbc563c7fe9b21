using SQLite;

namespace Statistics
{
    /// <summary>
    /// One counter of the usage statistics, by name.
    /// </summary>
    public class StatisticsTable
    {
        [PrimaryKey] public string Name { get; set; }
        public int Count { get; set; }
    }
}
