// A stand-in for the IOTPlatform server (which commands the farm's machines): building and starting it.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StubServer
{
    public static class ServerHost
    {
        /// <summary>The ports the app's code names, all on 127.0.0.1.</summary>
        public static readonly int[] Ports = { 80, 443, 5001, 5006, 6021, 7003, 7004, 8005 };

        /// <summary>Paths under /api/ that need no token.</summary>
        private static readonly string[] s_open = { "/api/user/login", "/api/v1/app-updates", "/api/lapp" };

        /// <summary>
        /// Builds the server listening on <paramref name="urls"/> (e.g. "http://127.0.0.1:5001";
        /// port 0 takes a free port), its store seeded from seed.json beside the program.
        /// With no urls it listens on 127.0.0.1 at <see cref="Ports"/>.
        /// </summary>
        public static WebApplication Create(params string[] urls)
        {
            if (urls == null || urls.Length == 0)
            {
                urls = Ports.Select(p => "http://127.0.0.1:" + p).ToArray();
            }

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                Args = Array.Empty<string>(),
            });
            builder.WebHost.UseUrls(urls);
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);

            builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            builder.Services.AddSingleton<Tokens>();
            builder.Services.AddSingleton<Push>();
            builder.Services.AddSignalR();

            var app = builder.Build();
            app.Use(RequireTokenAsync);
            UserApi.Map(app);
            DeviceApi.Map(app);
            TypeApi.Map(app);
            DetailApi.Map(app);
            HomeApi.Map(app);
            MeApi.Map(app);
            TimingApi.Map(app);
            RoundApi.Map(app);
            LinkApi.Map(app);
            ByTypeApi.Map(app);
            SfjApi.Map(app);
            MapApi.Map(app);
            MessageApi.Map(app);
            app.MapHub<RealHub>("/real");
            return app;
        }

        /// <summary>Create, then start.</summary>
        public static async Task<WebApplication> StartAsync(params string[] urls)
        {
            var app = Create(urls);
            await app.StartAsync();
            return app;
        }

        /// <summary>
        /// The first address the started server listens on, as the app writes ApiClient.Url:
        /// "http://127.0.0.1:PORT/" (the real port when it was started on port 0).
        /// </summary>
        public static string Address(WebApplication app)
        {
            return app.Urls.First().TrimEnd('/') + "/";
        }

        public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

        public static Push PushOf(WebApplication app) => app.Services.GetRequiredService<Push>();

        /// <summary>
        /// /api/... (but login) and the hub /real need a valid bearer token, in the Authorization
        /// header or, for the hub, the access_token query; without one the answer is 401.
        /// </summary>
        private static async Task RequireTokenAsync(HttpContext ctx, Func<Task> next)
        {
            var path = ctx.Request.Path;
            bool hub = path.StartsWithSegments("/real");
            bool api = path.StartsWithSegments("/api") && !s_open.Any(p => path.StartsWithSegments(p));
            if (hub || api)
            {
                string token = null;
                string header = ctx.Request.Headers.Authorization;
                if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    token = header.Substring("Bearer ".Length).Trim();
                }
                if (token == null && hub)
                {
                    token = ctx.Request.Query["access_token"];
                }
                var principal = ctx.RequestServices.GetRequiredService<Tokens>().Check(token);
                if (principal == null)
                {
                    ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    ctx.Response.Headers.WWWAuthenticate = "Bearer";
                    return;
                }
                ctx.User = principal;
            }
            await next();
        }
    }
}
