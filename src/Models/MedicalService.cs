namespace ZenteTo.Models
{
    /// <summary>
    /// A home-care service from the catalogue; Logo is a server path such as "~\Uploads\x.png".
    /// </summary>
    public class MedicalService
    {
        public int MedicalServiceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Logo { get; set; }
        public decimal ServiceFee { get; set; }
        public string PriceUnit { get; set; }
        public bool IsAdditionalService { get; set; }
    }
}
