// Stands in for the app's backend: JSON in and out with Newtonsoft.Json, so the names are exactly the
// ones the app's models have.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Http
    {
        public static IResult Json(object value) =>
            Results.Text(JsonConvert.SerializeObject(value), "application/json");

        // The body as one of the app's models.
        public static async Task<T> Body<T>(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        // The body as a JSON object of simple arguments keyed by parameter name.
        public static async Task<JObject> Args(HttpContext ctx) => await Body<JObject>(ctx) ?? new JObject();

        public static string Arg(this JObject args, string name) =>
            (string)args.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static string Query(HttpContext ctx, string name)
        {
            var value = ctx.Request.Query[name].ToString();
            return value.Length == 0 ? null : value;
        }
    }
}
