// Stands in for the app's backend: the wellness packages, the home-care subscription plans and their
// payments. A purchase or a subscription starts unpaid (Pending); a bank deposit is kept with its slip
// and leaves the payment Waiting_For_Approval; only an accepted card payment approves it, which makes
// the package or the subscriptions active. A member holds one live purchase of a package and a user one
// live subscription of a plan (active, or still waiting for its payment). An active subscription keeps
// one tracker a month for each covered service, counting the month's visits.
using Newtonsoft.Json;
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        /// <summary>
        /// Every list of the package area lives on the shared State, and each endpoint reads it
        /// inside state.Read or changes it inside state.Change, giving new records the highest
        /// existing id plus one. Most endpoints take the caller from Auth.UserId and answer 401
        /// without one, then check the JSON body against the stored fees: BuyPackage charges the
        /// first member's package price once per member, and CreateSubscription takes the member
        /// count as TotalFee divided by Fee. A card approval through CardGateway activates every
        /// record tied to the payment, and for subscriptions it restarts StartDate and EndDate at
        /// that moment. A visit tracker's month is counted from StartDate and created the first
        /// time the month is read.
        /// </summary>
        public List<PackageInformation> Packages { get; set; } = new List<PackageInformation>();
        public List<UserMedicalPackage> UserMedicalPackages { get; set; } = new List<UserMedicalPackage>();
        public List<UserMedicalPackagePayment> UserMedicalPackagePayments { get; set; } = new List<UserMedicalPackagePayment>();
        public List<SubscriptionPlan> SubscriptionPlans { get; set; } = new List<SubscriptionPlan>();
        // The fees of each plan; Name and Description come from its plan.
        public List<SubscriptionPlanInformation> SubscriptionPlanFees { get; set; } = new List<SubscriptionPlanInformation>();
        public List<SubscriptionService> SubscriptionServices { get; set; } = new List<SubscriptionService>();
        public List<UserSubscription> UserSubscriptions { get; set; } = new List<UserSubscription>();
        public List<UserSubscriptionPayment> UserSubscriptionPayments { get; set; } = new List<UserSubscriptionPayment>();
        public List<UserSubscriptionTracker> UserSubscriptionTrackers { get; set; } = new List<UserSubscriptionTracker>();
        public List<Bank> Banks { get; set; } = new List<Bank>();
        public List<BankDeposit> BankDeposits { get; set; } = new List<BankDeposit>();
        public List<string> Currencies { get; set; } = new List<string>();

        [JsonIgnore] public CardGateway Cards { get; } = new CardGateway();

        // The user's subscriptions as the app shows them; activeOnly keeps those running now. Run it
        // inside Change: it adds the current month's trackers.
        public List<UserSubscriptionInformation> SubscriptionsOf(string userId, bool activeOnly)
        {
            var now = DateTime.Now;
            return UserSubscriptions
                .Where(s => s.UserId == userId && (!activeOnly || Running(s, now)))
                .Select(s =>
                {
                    var services = SubscriptionServices.Where(ss => ss.SubscriptionPlanId == s.SubscriptionPlanId).ToList();
                    CurrentTrackers(s, now);
                    return new UserSubscriptionInformation
                    {
                        userSubscription = s,
                        subscriptionPlan = SubscriptionPlans.FirstOrDefault(p => p.SubscriptionPlanId == s.SubscriptionPlanId),
                        SubscriptionServices = services,
                        MedicalServices = MedicalServices.Where(m => services.Any(ss => ss.MedicalServiceId == m.MedicalServiceId)).ToList(),
                        userSubscriptionPayment = UserSubscriptionPayments.FirstOrDefault(p => p.UserSubscriptionPaymentId == s.UserSubscriptionPaymentId),
                        userSubscriptionTracker = UserSubscriptionTrackers.Where(t => t.UserSubscriptionId == s.UserSubscriptionId).ToList(),
                    };
                })
                .ToList();
        }

        // This month's tracker of a running subscription of the user that covers the service and has
        // a visit left, or null. Run it inside Change; the caller counts a visit with Visited++.
        public UserSubscriptionTracker CoveringTracker(string userId, int medicalServiceId)
        {
            var now = DateTime.Now;
            return UserSubscriptions
                .Where(s => s.UserId == userId && Running(s, now))
                .SelectMany(s => CurrentTrackers(s, now))
                .FirstOrDefault(t => t.Visited < t.TotalVisitPerMonth
                    && SubscriptionServices.Any(ss => ss.SubscriptionServiceId == t.SubscriptionServiceId && ss.MedicalServiceId == medicalServiceId));
        }

        static bool Running(UserSubscription s, DateTime now) =>
            s.Status == UserSubscriptionStatus.Active && s.StartDate <= now && now < s.EndDate;

        // The trackers of the subscription's current month, made when missing; none unless running.
        List<UserSubscriptionTracker> CurrentTrackers(UserSubscription s, DateTime now)
        {
            if (!Running(s, now))
                return new List<UserSubscriptionTracker>();
            var month = (now.Year - s.StartDate.Year) * 12 + now.Month - s.StartDate.Month;
            if (s.StartDate.AddMonths(month) > now)
                month--;
            var start = s.StartDate.AddMonths(month);
            var trackers = new List<UserSubscriptionTracker>();
            foreach (var ss in SubscriptionServices.Where(x => x.SubscriptionPlanId == s.SubscriptionPlanId && x.MonthlyVisit > 0))
            {
                var tracker = UserSubscriptionTrackers.FirstOrDefault(t => t.UserSubscriptionId == s.UserSubscriptionId
                    && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate == start);
                if (tracker == null)
                {
                    tracker = new UserSubscriptionTracker
                    {
                        UserSubscriptionTrackerId = UserSubscriptionTrackers.Select(t => t.UserSubscriptionTrackerId).DefaultIfEmpty(0).Max() + 1,
                        UserSubscriptionId = s.UserSubscriptionId,
                        SubscriptionServiceId = ss.SubscriptionServiceId,
                        MonthStartDate = start,
                        MonthEndDate = start.AddMonths(1),
                        TotalVisitPerMonth = ss.MonthlyVisit,
                        DateCreated = now,
                    };
                    UserSubscriptionTrackers.Add(tracker);
                }
                trackers.Add(tracker);
            }
            return trackers;
        }
    }

    // A bank deposit the user reported, waiting for someone to check it against the bank.
    public class BankDeposit
    {
        public int BankPaymentId { get; set; }
        public string UserId { get; set; }
        public BankPayment Payment { get; set; }
        // Server path of the slip photo, or null.
        public string Slip { get; set; }
        public DateTime Received { get; set; }
    }

    // Stands in for the card-payment processor: it declines every charge. Only a test may set Accept.
    public class CardGateway
    {
        public bool Accept { get; set; }

        public bool Charge(StripeInformation card, decimal amount, string currency) =>
            Accept && card != null && amount > 0 && !string.IsNullOrEmpty(card.CardNumber) && currency != null;
    }

    public static class PackageApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("GetPackages", () => Http.Json(state.Read(() => state.Packages)));

            api.MapPost("BuyPackage", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var purchase = await Http.Body<UserPackageInformation>(ctx);
                var payment = purchase?.UserMedicalPackagePayment;
                var members = purchase?.UserMedicalPackages;
                if (payment == null || members == null || members.Count == 0)
                    return Results.BadRequest();
                return state.Change<IResult>(() =>
                {
                    var package = state.Packages.FirstOrDefault(p => p.PackageId == members[0].MedicalPackageId);
                    var fee = payment.Currency == "ETB" ? package?.Price : payment.Currency == "USD" ? package?.PriceInUSD : null;
                    if (fee == null || members.Any(m => m.MedicalPackageId != package.PackageId)
                        || members.GroupBy(m => (m.PackageUserType, m.PatientId)).Any(g => g.Count() > 1))
                        return Results.BadRequest();
                    var taken = state.UserMedicalPackages.Any(u => u.MedicalPackageId == package.PackageId
                        && members.Any(m => m.PatientId == u.PatientId && m.PackageUserType == u.PackageUserType)
                        && state.UserMedicalPackagePayments.Any(p => p.UserMedicalPackagePaymentId == u.UserMedicalPackagePaymentId && p.TransactionStatus != TransactionStatus.Disapproved));
                    if (taken)
                        return Http.Json("alreadypurchased");
                    var now = DateTime.Now;
                    var saved = new UserMedicalPackagePayment
                    {
                        UserMedicalPackagePaymentId = state.UserMedicalPackagePayments.Select(p => p.UserMedicalPackagePaymentId).DefaultIfEmpty(0).Max() + 1,
                        Fee = fee.Value,
                        Currency = payment.Currency,
                        NumberOfMembers = members.Count,
                        TotalFee = fee.Value * members.Count,
                        PaymentMethod = payment.PaymentMethod,
                        PayerUserId = userId,
                        TransactionStatus = TransactionStatus.Pending,
                        DateCreated = now,
                        CreatedBy = userId,
                    };
                    if (saved.Currency == "ETB" && TelebirrCheckout.On)
                        saved.TelebirrPaymentUrl = TelebirrCheckout.Address(ctx, saved.UserMedicalPackagePaymentId);
                    state.UserMedicalPackagePayments.Add(saved);
                    var firstId = state.UserMedicalPackages.Select(u => u.UserMedicalPackageId).DefaultIfEmpty(0).Max() + 1;
                    var enrolled = members.Select((m, i) => new UserMedicalPackage
                    {
                        UserMedicalPackageId = firstId + i,
                        PatientId = m.PatientId,
                        PackageUserType = m.PackageUserType,
                        MedicalPackageId = package.PackageId,
                        PackageStatus = UserPackageStatus.In_Active,
                        UserMedicalPackagePaymentId = saved.UserMedicalPackagePaymentId,
                        DateCreated = now,
                        CreatedBy = userId,
                    }).ToList();
                    state.UserMedicalPackages.AddRange(enrolled);
                    return Http.Json(new UserPackageInformation
                    {
                        UserMedicalPackages = enrolled,
                        UserMedicalPackagePayment = saved,
                        Members = enrolled.Select(e => e.PatientId).ToList(),
                    });
                });
            });

            api.MapGet("GetUserPackages", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() => state.UserMedicalPackagePayments
                    .Where(p => p.PayerUserId == userId)
                    .Select(p =>
                    {
                        var members = state.UserMedicalPackages.Where(u => u.UserMedicalPackagePaymentId == p.UserMedicalPackagePaymentId).ToList();
                        return new SingleUserPackageInformation
                        {
                            MedicalPackage = Priced(state.Packages.FirstOrDefault(x => x.PackageId == members.FirstOrDefault()?.MedicalPackageId), p.Currency),
                            UserMedicalPackagePayment = p,
                            Members = members.Select(u => u.PatientId).ToList(),
                        };
                    })
                    .ToList()));
            });

            // The package as it was bought: a copy priced in the purchase's currency.
            static PackageInformation Priced(PackageInformation package, string currency)
            {
                if (package == null)
                    return null;
                var copy = JsonConvert.DeserializeObject<PackageInformation>(JsonConvert.SerializeObject(package));
                copy.SelectedCurrency = currency;
                copy.SelectedPrice = currency == "ETB" ? copy.Price : copy.PriceInUSD;
                return copy;
            }

            api.MapGet("GetSubscriptionPlans", () => Http.Json(state.Read(() => state.SubscriptionPlanFees
                .Select(f =>
                {
                    var plan = state.SubscriptionPlans.FirstOrDefault(p => p.SubscriptionPlanId == f.SubscriptionPlanId);
                    return new SubscriptionPlanInformation
                    {
                        SubscriptionPlanId = f.SubscriptionPlanId,
                        SubscriptionPlanFeeId = f.SubscriptionPlanFeeId,
                        Name = plan?.Name,
                        Description = plan?.Description,
                        FeeInETB = f.FeeInETB,
                        FeeInUSD = f.FeeInUSD,
                        YearlyFeeInETB = f.YearlyFeeInETB,
                        YearlyFeeInUSD = f.YearlyFeeInUSD,
                        YearlyDiscountRate = f.YearlyDiscountRate,
                    };
                })
                .ToList())));

            api.MapPost("CreateSubscription", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var info = await Http.Body<SubscriptionInformation>(ctx);
                if (info?.SubscribingUsers == null)
                    return Results.BadRequest();
                return state.Change<IResult>(() =>
                {
                    var fees = state.SubscriptionPlanFees.FirstOrDefault(f => f.SubscriptionPlanFeeId == info.SubscriptionPlanFeeId && f.SubscriptionPlanId == info.SubscriptionPlanId);
                    decimal? planFee = info.Currency == "ETB" ? (info.IsAnnualSubscription ? fees?.YearlyFeeInETB : fees?.FeeInETB)
                        : info.Currency == "USD" ? (info.IsAnnualSubscription ? fees?.YearlyFeeInUSD : fees?.FeeInUSD) : null;
                    var chargedMonths = info.IsAnnualSubscription ? 1 : info.NumberOfMonths;
                    var users = info.SubscribingUsers.Distinct().ToList();
                    // Fee is one member's fee for the whole period; the total says how many members.
                    if (planFee == null || chargedMonths < 1 || info.Fee != planFee * chargedMonths || info.Fee <= 0
                        || info.TotalFee % info.Fee != 0 || info.TotalFee < info.Fee || users.Count == 0
                        || users.Any(u => state.UserById(u) == null))
                        return Results.BadRequest();
                    var now = DateTime.Now;
                    if (state.UserSubscriptions.Any(s => s.SubscriptionPlanId == info.SubscriptionPlanId && users.Contains(s.UserId)
                        && (s.Status == UserSubscriptionStatus.Active ? s.EndDate > now
                            : state.UserSubscriptionPayments.Any(p => p.UserSubscriptionPaymentId == s.UserSubscriptionPaymentId && p.TransactionStatus != TransactionStatus.Disapproved))))
                        return Http.Json("alreadysubscribed");
                    var members = (int)(info.TotalFee / info.Fee);
                    var payment = new UserSubscriptionPayment
                    {
                        UserSubscriptionPaymentId = state.UserSubscriptionPayments.Select(p => p.UserSubscriptionPaymentId).DefaultIfEmpty(0).Max() + 1,
                        Fee = info.Fee,
                        Currency = info.Currency,
                        NumberOfSubscribers = members,
                        TotalFee = info.Fee * members,
                        SubscriptionPlanFeeId = info.SubscriptionPlanFeeId,
                        PaymentMethod = info.PaymentMethod,
                        PayerUserId = userId,
                        TransactionStatus = TransactionStatus.Pending,
                        DateCreated = now,
                        CreatedBy = userId,
                    };
                    state.UserSubscriptionPayments.Add(payment);
                    var months = info.IsAnnualSubscription ? 12 : info.NumberOfMonths;
                    foreach (var user in users)
                        state.UserSubscriptions.Add(new UserSubscription
                        {
                            UserSubscriptionId = state.UserSubscriptions.Select(s => s.UserSubscriptionId).DefaultIfEmpty(0).Max() + 1,
                            UserId = user,
                            SubscriptionPlanId = info.SubscriptionPlanId,
                            StartDate = now,
                            EndDate = now.AddMonths(months),
                            NumberOfMonths = months,
                            IsAnnualSubscription = info.IsAnnualSubscription,
                            Status = UserSubscriptionStatus.In_Active,
                            UserSubscriptionPaymentId = payment.UserSubscriptionPaymentId,
                            DateCreated = now,
                            CreatedBy = userId,
                        });
                    return Http.Json(payment);
                });
            });

            api.MapGet("GetUserSubscribedServices", (HttpContext ctx) => Subscriptions(ctx, state, true));
            api.MapGet("GetUserSubscriptionServices", (HttpContext ctx) => Subscriptions(ctx, state, false));

            api.MapGet("GetBanks", () => Http.Json(state.Read(() => state.Banks)));
            api.MapGet("GetWelrenexProfile", () => Http.Json(new WelrenexProfile()));
            api.MapGet("GetCurrencies", () => Http.Json(state.Read(() => state.Currencies)));

            api.MapPost("ConfirmBankPayment", (Func<HttpContext, Task<IResult>>)(ctx => ConfirmDeposit(ctx, state, false)));
            api.MapPost("ConfirmPackageBankPayment", (Func<HttpContext, Task<IResult>>)(ctx => ConfirmDeposit(ctx, state, true)));

            api.MapPost("MakeStripePayment", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var card = await Http.Body<StripeInformation>(ctx);
                return Http.Json(state.Change(() =>
                {
                    var payment = state.UserSubscriptionPayments.FirstOrDefault(p => p.UserSubscriptionPaymentId == card?.UserSubscriptionPaymentId);
                    var mine = state.UserSubscriptions.Where(s => s.UserSubscriptionPaymentId == payment?.UserSubscriptionPaymentId).ToList();
                    if (payment == null || payment.TransactionStatus == TransactionStatus.Approved
                        || (payment.PayerUserId != userId && !mine.Any(s => s.UserId == userId))
                        || !state.Cards.Charge(card, payment.TotalFee, payment.Currency))
                        return false;
                    var now = DateTime.Now;
                    payment.TransactionStatus = TransactionStatus.Approved;
                    payment.PaymentMethod = PaymentMethod.CARD_PAYMENT;
                    payment.LastModified = now;
                    foreach (var s in mine)
                    {
                        s.Status = UserSubscriptionStatus.Active;
                        s.StartDate = now;
                        s.EndDate = now.AddMonths(s.NumberOfMonths);
                        s.LastModified = now;
                    }
                    state.Notify(userId, NotificationType.UserSubscription_Notification, "Your card payment is approved and your plan is active.");
                    return true;
                }));
            });

            api.MapPost("MakePackageStripePayment", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var card = await Http.Body<StripeInformation>(ctx);
                return Http.Json(state.Change(() =>
                {
                    var payment = state.UserMedicalPackagePayments.FirstOrDefault(p => p.UserMedicalPackagePaymentId == card?.UserPackagePaymentId);
                    if (payment == null || payment.TransactionStatus == TransactionStatus.Approved || payment.PayerUserId != userId
                        || !state.Cards.Charge(card, payment.TotalFee, payment.Currency))
                        return false;
                    var now = DateTime.Now;
                    payment.TransactionStatus = TransactionStatus.Approved;
                    payment.PaymentMethod = PaymentMethod.Stripe;
                    payment.LastModified = now;
                    foreach (var u in state.UserMedicalPackages.Where(u => u.UserMedicalPackagePaymentId == payment.UserMedicalPackagePaymentId))
                    {
                        u.PackageStatus = UserPackageStatus.Active;
                        u.ActivationDate = now;
                        u.LastModified = now;
                    }
                    state.Notify(userId, NotificationType.UserSubscription_Notification, "Your card payment is approved and your package is active.");
                    return true;
                }));
            });
        }

        static IResult Subscriptions(HttpContext ctx, State state, bool activeOnly)
        {
            var userId = Auth.UserId(ctx);
            if (userId == null)
                return Results.StatusCode(401);
            return Http.Json(state.Change(() => state.SubscriptionsOf(userId, activeOnly)));
        }

        // A reported deposit for a subscription or package payment (part "data", slip in part "file"):
        // kept for approval; the payment waits for it.
        static async Task<IResult> ConfirmDeposit(HttpContext ctx, State state, bool package)
        {
            var userId = Auth.UserId(ctx);
            if (userId == null)
                return Results.StatusCode(401);
            if (!ctx.Request.HasFormContentType)
                return Results.BadRequest();
            var form = await ctx.Request.ReadFormAsync();
            var deposit = JsonConvert.DeserializeObject<BankPayment>(form["data"].ToString());
            var file = form.Files["file"];
            if (deposit == null || (file == null && string.IsNullOrWhiteSpace(deposit.TransactionId)))
                return Http.Json(false);
            var ok = state.Read(() => state.Banks.Any(b => b.BankId == deposit.BankId) && (package
                ? state.UserMedicalPackagePayments.Any(p => p.UserMedicalPackagePaymentId == deposit.UserMedicalPackagePaymentId
                    && p.PayerUserId == userId && p.TransactionStatus != TransactionStatus.Approved)
                : state.UserSubscriptionPayments.Any(p => p.UserSubscriptionPaymentId == deposit.UserSubscriptionPaymentId
                    && p.TransactionStatus != TransactionStatus.Approved
                    && (p.PayerUserId == userId || state.UserSubscriptions.Any(s => s.UserSubscriptionPaymentId == p.UserSubscriptionPaymentId && s.UserId == userId)))));
            if (!ok)
                return Http.Json(false);
            var slip = file == null ? null : await Files.Store(state, file, file.FileName);
            return Http.Json(state.Change(() =>
            {
                var record = new BankDeposit
                {
                    BankPaymentId = state.BankDeposits.Select(d => d.BankPaymentId).DefaultIfEmpty(0).Max() + 1,
                    UserId = userId,
                    Payment = deposit,
                    Slip = slip,
                    Received = DateTime.Now,
                };
                state.BankDeposits.Add(record);
                if (package)
                {
                    var payment = state.UserMedicalPackagePayments.First(p => p.UserMedicalPackagePaymentId == deposit.UserMedicalPackagePaymentId);
                    payment.TransactionStatus = TransactionStatus.Waiting_For_Approval;
                    payment.BankPaymentId = record.BankPaymentId;
                    payment.LastModified = record.Received;
                }
                else
                {
                    var payment = state.UserSubscriptionPayments.First(p => p.UserSubscriptionPaymentId == deposit.UserSubscriptionPaymentId);
                    payment.TransactionStatus = TransactionStatus.Waiting_For_Approval;
                    payment.LastModified = record.Received;
                }
                state.Notify(userId, NotificationType.UserSubscription_Notification,
                    "Your bank payment (transaction " + deposit.TransactionId + ") is recorded and waits for approval.");
                return true;
            }));
        }
    }
}
