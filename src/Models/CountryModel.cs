namespace ZenteTo.Models
{
    /// <summary>
    /// A country as picked by the user: name, dialling code and flag image.
    /// </summary>
    public class CountryModel
    {
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string FlagUrl { get; set; }
    }
}
