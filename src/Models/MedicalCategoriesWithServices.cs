using System.Collections.Generic;

namespace ZenteTo.Models
{
    /// <summary>
    /// A service category with the services it holds.
    /// </summary>
    public class MedicalCategoriesWithServices
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public List<MedicalService> Services { get; set; }
    }
}
