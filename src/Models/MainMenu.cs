namespace ZenteTo.Models
{
    /// <summary>
    /// One tile of the home page menu.
    /// </summary>
    public class MainMenu
    {
        public int Id { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PromoLabel { get; set; }
    }
}
