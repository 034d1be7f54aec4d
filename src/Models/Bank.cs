namespace ZenteTo.Models
{
    /// <summary>
    /// A bank that takes deposits, with the account number to pay into; Logo is a server path.
    /// </summary>
    public class Bank
    {
        public int BankId { get; set; }
        public string Name { get; set; }
        public string Logo { get; set; }
        public string WelrenexAccountNumber { get; set; }
    }
}
