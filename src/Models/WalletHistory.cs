using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// One wallet movement; SenderId and ReceiverId are user ids, so a transfer reads both ways.
    /// </summary>
    public class WalletHistory
    {
        public int WalletHistoryId { get; set; }
        public decimal Amount { get; set; }
        public DateTime DateCreated { get; set; }
        public TransactionType Type { get; set; }
        public string SenderId { get; set; }
        public string ReceiverId { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
    }
}
