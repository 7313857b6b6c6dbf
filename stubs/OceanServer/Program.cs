// Stands in for the practice server ("Ocean") the app talks to, in session mode (notes/server.md):
// ASP.NET Core on the address given by --urls, every route under /MineVikWebServices as
// Server.GetUri() forms it, DOMO-ClientID/DOMO-Token/DOMO-Status headers, an in-memory store seeded
// from seed.json. Each area's endpoints are in the file named after it.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MineVik.DataModel.Core;

namespace OceanServer
{
    public class Program
    {
        public const string BasePath = "/MineVikWebServices";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server; "--Seed path" picks another seed file (default: seed.json beside the
        /// assembly).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            Store store = new Store(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);

            WebApplication app = builder.Build();
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("OceanServer stand-in listening on " + string.Join(", ", app.Urls) + BasePath));

            // Every response carries the session's token and the Active status; sessions are
            // keyed by ClientID, so a token set during this request (BeginSession) goes out too.
            app.Use(async (HttpContext c, Func<Task> next) =>
            {
                Console.WriteLine(c.Request.Method + " " + c.Request.Path + (c.GetEndpoint() == null ? "  (no such endpoint)" : string.Empty));
                c.Response.OnStarting(() =>
                {
                    c.Response.Headers["DOMO-Token"] = store.Client(c)?.Token ?? string.Empty;
                    c.Response.Headers["DOMO-Status"] = ((int)enumSessionStatus.Active).ToString();
                    return Task.CompletedTask;
                });
                await next();
            });

            RouteGroupBuilder ocean = app.MapGroup(BasePath);
            WebServiceInfo.Map(ocean);
            Utility.Map(ocean);
            Security.Map(ocean);
            CommandExecutor.Map(ocean);
            Images.Map(ocean);
            Documents.Map(ocean);
            PatientComments.Map(ocean);
            Questionnaires.Map(ocean);
            Aquarium.Map(ocean);
            CareCalls.Map(ocean);
            EntityContacts.Map(ocean);
            PatientSignIn.Map(ocean);
            Dapi.Map(ocean);
            UserGuide.Map(app);

            // What a practice admin reads off the server: the activation code issued for a
            // ClientID, or the last one issued.
            app.MapGet("/_admin/activation/{clientId?}", (string clientId) =>
            {
                Client client = clientId == null ? store.LastClient : store.Client(clientId);
                return client == null ? Results.NotFound() : Results.Text(client.ActivationCode);
            });
            return app;
        }
    }
}
