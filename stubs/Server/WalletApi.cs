// Stands in for the app's backend: the wallet area. Each user has one wallet, made at first sign-in.
// The balance is computed from the history: money in (a deposit, a transfer received) counts once it
// is Approved; money out (a withdrawal, a transfer sent) counts unless Disapproved, so a withdrawal
// waiting to be collected is held. A deposit stays Pending until its payment is made; paying it is
// billing's part, and nothing here does it: only PayDeposit, which no route calls.
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        public List<UserWallet> Wallets { get; set; } = new List<UserWallet>();

        public List<WalletHistory> WalletHistories { get; set; } = new List<WalletHistory>();

        public UserWallet WalletOf(string userId) => Wallets.FirstOrDefault(w => w.UserId == userId);

        public decimal BalanceOf(string userId) => WalletHistories
            .Where(h => h.TransactionStatus != TransactionStatus.Disapproved)
            .Sum(h => (h.ReceiverId == userId && h.TransactionStatus == TransactionStatus.Approved ? h.Amount : 0)
                - (h.SenderId == userId ? h.Amount : 0));

        // The payment of a pending deposit is recorded: the deposit counts in the balance from now on.
        public bool PayDeposit(int walletHistoryId)
        {
            var deposit = Change(() =>
            {
                var h = WalletHistories.FirstOrDefault(w => w.WalletHistoryId == walletHistoryId
                    && w.Type == TransactionType.Deposit && w.TransactionStatus == TransactionStatus.Pending);
                if (h != null)
                    h.TransactionStatus = TransactionStatus.Approved;
                return h;
            });
            if (deposit != null)
                Notify(deposit.ReceiverId, NotificationType.Wallet_Notification,
                    $"Your deposit of {deposit.Amount} ETB (transaction {deposit.WalletHistoryId}) is paid and added to your wallet.");
            return deposit != null;
        }
    }

    // A wallet and the user it belongs to.
    public class UserWallet
    {
        public string UserId { get; set; }
        public Wallet Wallet { get; set; }
    }

    public static class WalletApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("GetUserWallet", (HttpContext ctx) =>
            {
                var userId = Http.Query(ctx, "userId");
                var refused = Auth.Refuse(ctx, userId);
                if (refused != null)
                    return refused;
                var wallet = state.Read(() => state.WalletOf(userId) == null ? null
                    : new Wallet { WalletId = state.WalletOf(userId).Wallet.WalletId, Balance = state.BalanceOf(userId) });
                return wallet == null ? Results.NotFound() : Http.Json(wallet);
            });

            api.MapPost("CreateWallet", async (HttpContext ctx) =>
            {
                var userId = (await Http.Args(ctx)).Arg("userId");
                var refused = Auth.Refuse(ctx, userId);
                if (refused != null)
                    return refused;
                return Http.Json(state.Change(() =>
                {
                    var wallet = state.WalletOf(userId);
                    if (wallet == null)
                    {
                        wallet = new UserWallet
                        {
                            UserId = userId,
                            Wallet = new Wallet { WalletId = state.Wallets.Select(w => w.Wallet.WalletId).DefaultIfEmpty(0).Max() + 1 },
                        };
                        state.Wallets.Add(wallet);
                    }
                    wallet.Wallet.Balance = state.BalanceOf(userId);
                    return wallet.Wallet;
                }));
            });

            api.MapGet("GetWalletHistory", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() => state.WalletHistories.Where(h => h.SenderId == userId || h.ReceiverId == userId)
                    .OrderByDescending(h => h.WalletHistoryId).ToList()));
            });

            // A deposit waits for its payment.
            api.MapPost("DepositMoney", async (HttpContext ctx) => { return await Move(ctx, state, TransactionType.Deposit, null); });

            // A withdrawal is held from the balance until the cash is collected.
            api.MapPost("WithdrawMoney", async (HttpContext ctx) => { return await Move(ctx, state, TransactionType.Withdraw, null); });

            // A transfer moves the money at once and is one entry seen by both users.
            api.MapPost("WalletTransfer", async (HttpContext ctx) => { return await Move(ctx, state, TransactionType.Transfer, "receiverId"); });
        }

        const decimal Minimum = 50;

        // Records one movement for the caller; 400 when the amount is under the minimum, the balance
        // does not cover money going out, or the receiver is no other user.
        static async Task<IResult> Move(HttpContext ctx, State state, TransactionType type, string receiverKey)
        {
            var userId = Auth.UserId(ctx);
            if (userId == null)
                return Results.StatusCode(401);
            var args = await Http.Args(ctx);
            decimal amount;
            try
            {
                amount = (decimal)args.GetValue("amount", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return Results.BadRequest();
            }
            var receiverId = receiverKey == null ? null : args.Arg(receiverKey);
            var history = state.Change(() =>
            {
                if (amount < Minimum)
                    return null;
                if (type != TransactionType.Deposit && state.BalanceOf(userId) < amount)
                    return null;
                if (type == TransactionType.Transfer && (receiverId == userId || state.UserById(receiverId) == null))
                    return null;
                var h = new WalletHistory
                {
                    WalletHistoryId = state.WalletHistories.Select(w => w.WalletHistoryId).DefaultIfEmpty(0).Max() + 1,
                    Amount = amount,
                    DateCreated = DateTime.Now,
                    Type = type,
                    SenderId = type == TransactionType.Deposit ? null : userId,
                    ReceiverId = type == TransactionType.Deposit ? userId : receiverId,
                    TransactionStatus = type == TransactionType.Transfer ? TransactionStatus.Approved : TransactionStatus.Pending,
                };
                state.WalletHistories.Add(h);
                return h;
            });
            if (history == null)
                return Results.BadRequest();
            if (type == TransactionType.Transfer)
            {
                var sender = state.Read(() => state.UserById(userId).User);
                state.Notify(receiverId, NotificationType.Wallet_Notification,
                    $"You have received {amount} ETB from {sender.FirstName} {sender.LastName}. Transaction number {history.WalletHistoryId}.");
            }
            return Http.Json(history);
        }
    }
}
