namespace ZenteTo.Models
{
    /// <summary>
    /// One row of the wallet history as shown: every field is display text.
    /// </summary>
    public class Transaction
    {
        public string Title { get; set; }
        public string Date { get; set; }
        public string Icon { get; set; }
        public string Amount { get; set; }
        public string Status { get; set; }
    }
}
