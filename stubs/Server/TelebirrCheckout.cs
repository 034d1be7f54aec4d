// Stands in for Telebirr, the mobile-money checkout (a billing service). With ZENTETO_TELEBIRR set to
// "on", an ETB package purchase carries the address of this checkout page as its TelebirrPaymentUrl;
// otherwise it carries none and the app goes to the bank page. The page shows what is to be paid and
// says that the payment was not made: it takes no money and never marks a payment paid.
using System.Net;

namespace Server
{
    public static class TelebirrCheckout
    {
        public const string Setting = "ZENTETO_TELEBIRR";

        public static bool On => Environment.GetEnvironmentVariable(Setting) == "on";

        // The checkout address of a purchase, on the server that took the request.
        public static string Address(HttpContext ctx, int paymentId) =>
            ctx.Request.Scheme + "://" + ctx.Request.Host + "/telebirr/checkout/" + paymentId;

        public static void Map(IEndpointRouteBuilder app, State state)
        {
            app.MapGet("/telebirr/checkout/{id:int}", (int id) =>
            {
                var (payment, title) = state.Read(() =>
                {
                    var found = state.UserMedicalPackagePayments.FirstOrDefault(p => p.UserMedicalPackagePaymentId == id);
                    var member = state.UserMedicalPackages.FirstOrDefault(u => u.UserMedicalPackagePaymentId == id);
                    return (found, state.Packages.FirstOrDefault(p => p.PackageId == member?.MedicalPackageId)?.Title);
                });
                if (payment == null)
                    return Results.NotFound();
                return Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Telebirr checkout</title></head><body>"
                    + "<h1>Telebirr checkout (stand-in)</h1>"
                    + "<p>Pay " + WebUtility.HtmlEncode(payment.Currency) + " " + payment.TotalFee.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                    + " for " + WebUtility.HtmlEncode(title ?? "a package") + " (" + payment.NumberOfMembers + " member(s)), purchase " + id + ".</p>"
                    + "<p>The payment was not made: this checkout is a stand-in and takes no money. Close this page to return to the app.</p>"
                    + "</body></html>", "text/html");
            });
        }
    }
}
