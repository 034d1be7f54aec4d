/*
 * Holds a wallet's id and its balance, kept as a decimal so money amounts stay exact.
 */
namespace ZenteTo.Models
{
    public class Wallet
    {
        public int WalletId { get; set; }
        public decimal Balance { get; set; }
    }
}
