// Stands in for the app's backend: the wallet area. Each user has one wallet.
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        public List<UserWallet> Wallets { get; set; } = new List<UserWallet>();

        public UserWallet WalletOf(string userId) => Wallets.FirstOrDefault(w => w.UserId == userId);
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
                var wallet = state.Read(() => state.WalletOf(userId));
                return wallet == null ? Results.NotFound() : Http.Json(wallet.Wallet);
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
                    return wallet.Wallet;
                }));
            });
        }
    }
}
