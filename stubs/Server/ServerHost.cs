// Stands in for the app's backend: starts the REST API on 127.0.0.1 only, in this process, so the phone
// stand-in and the tests can run it beside the app. Port 0 takes any free port.
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Server
{
    public static class ServerHost
    {
        public const string ApiPath = "/api/1.7";

        public static WebApplication Start(string dataDir, int port = 0)
        {
            var state = State.Load(Path.GetFullPath(dataDir));
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ServerHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            var api = app.MapGroup(ApiPath);
            Files.Map(api, state);
            AccountApi.Map(api, state);
            WalletApi.Map(api, state);
            NotificationApi.Map(api, state);
            FamilyApi.Map(api, state);
            RecordApi.Map(api, state);
            RecordApi.MapPartnerPortal(app);
            RequestApi.Map(api, state);
            PackageApi.Map(api, state);
            TelebirrCheckout.Map(app, state);
            MapsApi.Map(app, state);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        // e.g. "http://127.0.0.1:5123"
        public static string BaseAddress(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        // e.g. "http://127.0.0.1:5123/api/1.7", the app's baseUrl.
        public static string ApiAddress(WebApplication app) => BaseAddress(app) + ApiPath;

        public static State StateOf(WebApplication app) => app.Services.GetRequiredService<State>();
    }
}
