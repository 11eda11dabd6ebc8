// Stand-in for the ZendeRex web service: start-up, sign-in, bearer tokens and the HTTP routes.
// Binds to 127.0.0.1:5080 unless `--urls`, `--port N` or the environment variable ZENDEREX_PORT
// says otherwise. Serves HTTP/1.1 only, so a 409 carries the reason phrase "Conflict".
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ZendeRexApi;

ZendeRexApiServer.Build(args).Run();

namespace ZendeRexApi
{
    /// <summary>
    /// Builds the web service. Each build starts a fresh store from seed.json. With "--port 0" the
    /// system picks a free port, which app.Urls gives after StartAsync.
    /// </summary>
    public static class ZendeRexApiServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                var port = builder.Configuration["port"] ?? Environment.GetEnvironmentVariable("ZENDEREX_PORT") ?? "5080";
                builder.WebHost.UseUrls("http://127.0.0.1:" + int.Parse(port));
            }
            builder.WebHost.ConfigureKestrel(k => k.ConfigureEndpointDefaults(l => l.Protocols = HttpProtocols.Http1));
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var app = builder.Build();
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!.AsObject();
            var service = new Service(seed);
            app.MapGet("/swagger/index.html", () => Results.Content("<html><body>ZendeRex API stand-in</body></html>", "text/html"));
            app.MapGet("/api/Authentication", service.ListDatabases);
            app.MapPost("/api/Authentication", service.IssueToken);
            app.Map("/api/{collection}/{**rest}", service.Data);
            return app;
        }
    }

    /// <summary>
    /// The request handlers: accounts and tokens here, the records in one Store per company database.
    /// </summary>
    sealed class Service
    {
        readonly JsonArray accounts;
        readonly Dictionary<string, Store> databases = new(StringComparer.OrdinalIgnoreCase);
        readonly ConcurrentDictionary<string, (Store Db, string User)> tokens = new();

        public Service(JsonObject seed)
        {
            accounts = seed["Accounts"]!.AsArray();
            foreach (var (name, data) in seed["Databases"]!.AsObject())
            {
                databases[name] = new Store(data!.AsObject());
            }
        }

        /// <summary>GET /api/Authentication: the company databases of the user in the headers.</summary>
        public IResult ListDatabases(HttpContext ctx)
        {
            var account = SignIn(ctx);
            if (account == null)
            {
                return Results.Unauthorized();
            }
            var list = Databases(account).Select(d => (JsonNode)new JsonObject { ["Database"] = d });
            return Json(new JsonArray(list.ToArray()));
        }

        /// <summary>POST /api/Authentication: a token for the user and the database in the headers, as raw text.</summary>
        public IResult IssueToken(HttpContext ctx)
        {
            var account = SignIn(ctx);
            if (account == null)
            {
                return Results.Unauthorized();
            }
            string database = ctx.Request.Headers["database"].ToString();
            var name = Databases(account).FirstOrDefault(d => d.Equals(database, StringComparison.OrdinalIgnoreCase));
            if (name == null || !databases.TryGetValue(name, out var db))
            {
                return Results.Text("This user may not use database '" + database + "'.", statusCode: 403);
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            lock (db)
            {
                tokens[token] = (db, db.UserOid(Store.Str(account["Email"])!));
            }
            return Results.Text(token, "text/plain");
        }

        /// <summary>GET, POST, PUT and DELETE on /api/{collection}[/...], for the bearer token's database.</summary>
        public async Task<IResult> Data(HttpContext ctx, string collection, string? rest)
        {
            var auth = ctx.Request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !tokens.TryGetValue(auth[7..].Trim(), out var session))
            {
                return Results.Unauthorized();
            }
            var name = Store.Served.FirstOrDefault(c => c.Equals(collection, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return Results.NotFound("No collection named " + collection);
            }
            var parts = (rest ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            var method = ctx.Request.Method;
            JsonObject? body = null;
            if (HttpMethods.IsPost(method) || HttpMethods.IsPut(method))
            {
                try
                {
                    body = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()) as JsonObject;
                }
                catch (JsonException)
                {
                }
                if (body == null)
                {
                    return Results.BadRequest("The body must be a JSON object.");
                }
            }

            var db = session.Db;
            lock (db)
            {
                if (HttpMethods.IsGet(method))
                {
                    var rows = db.Get(name, parts, ctx.Request.Query);
                    return rows == null ? Results.BadRequest("Unknown query for " + name) : Json(rows);
                }
                if (HttpMethods.IsPost(method) && parts.Length == 0)
                {
                    var oid = Store.Str(Store.Get(body, "Oid"));
                    if (string.IsNullOrEmpty(oid))
                    {
                        return Results.BadRequest("Oid is required.");
                    }
                    return db.Create(name, body!, session.User)
                        ? Json(body!)
                        : Results.Text("An object with Oid " + oid + " already exists in " + name + ".", statusCode: 409);
                }
                if (HttpMethods.IsPut(method) && parts.Length == 1)
                {
                    db.Put(name, parts[0], body!, session.User);
                    return Json(body!);
                }
                if (HttpMethods.IsDelete(method) && parts.Length == 1)
                {
                    return db.Delete(name, parts[0]) ? Results.Ok() : Results.NotFound("No object with Oid " + parts[0] + " in " + name);
                }
                return Results.StatusCode(405);
            }
        }

        JsonObject? SignIn(HttpContext ctx)
        {
            string user = ctx.Request.Headers["username"].ToString();
            string password = ctx.Request.Headers["password"].ToString();
            return accounts.OfType<JsonObject>().FirstOrDefault(a =>
                user.Equals(Store.Str(a["Email"]), StringComparison.OrdinalIgnoreCase) && password == Store.Str(a["Password"]));
        }

        static IEnumerable<string> Databases(JsonObject account) =>
            account["Databases"]!.AsArray().Select(d => Store.Str(d)!);

        static readonly JsonSerializerOptions Output = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(Output), "application/json; charset=utf-8");
    }
}
