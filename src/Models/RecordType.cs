namespace ZenteTo.Models
{
    /// <summary>
    /// One kind of health record with the number of entries the user has.
    /// </summary>
    public class RecordType
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public int EntryCount { get; set; }
    }
}
