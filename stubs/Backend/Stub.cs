// Stand-in for the restaurant's backend API and for the card payment gateway, which can't be had here.
// The backend answers the app's calls from restaurants.json and keeps orders and waiter calls in memory;
// the gateway is a plain stand-in: it handles no card, it shows the amount and sends the browser back.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

public class Store
{
    public JsonArray Restaurants { get; } = (JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "restaurants.json")))!["restaurants"]!;
    public List<JsonObject> Orders { get; } = new();
    public List<string> WaiterCalls { get; } = new();
    public Dictionary<string, JsonObject> Transactions { get; } = new();

    public JsonObject? BySlug(string? slug) => Restaurants.OfType<JsonObject>().FirstOrDefault(r => (string?)r["slug"] == slug);
    public JsonObject? ByUuid(string? uuid) => Restaurants.OfType<JsonObject>().FirstOrDefault(r => (string?)r["settings"]!["uuid"] == uuid);
}

public static class Stub
{
    public static WebApplication Create(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSingleton<Store>();
        builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
        var app = builder.Build();
        app.UseCors();
        var store = app.Services.GetRequiredService<Store>();

        app.MapGet("/api/SingleWeb/GetSettings", (string? slug) =>
            Results.Text(store.BySlug(slug) is { } r ? new JsonArray(r["settings"]!.DeepClone()).ToJsonString() : "[]", "application/json"));
        app.MapPut("/api/Misc/uploadToS3", () => Results.Ok());
        app.MapPost("/api/Misc/sendNotification", () => Results.Ok());
        app.MapGet("/api/Misc/getServerDate", () => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        app.MapGet("/api/SingleWeb/GetBussinesInfo", (string? uuid) =>
            store.ByUuid(uuid) is { } r ? Results.Text(new JsonArray(r["business"]!.DeepClone()).ToJsonString(), "application/json") : Results.NotFound());
        app.MapGet("/api/SingleWeb/GetAllArticles", (string? uuid) =>
            store.ByUuid(uuid) is { } r ? Results.Text(r["menu"]!.ToJsonString(), "application/json") : Results.NotFound());

        app.MapPost("/api/waiterCall", (JsonObject call) =>
        {
            var message = (string?)call["Message"];
            lock (store) store.WaiterCalls.Add(message ?? "");
            Console.WriteLine($"waiterCall {call["Uuid"] ?? call["UUID"]}: {message}");
            return true;
        });

        app.MapPost("/api/Billing/CreateOrUpdateGeneral", (JsonObject order) =>
        {
            lock (store)
            {
                store.Orders.Add(order);
                order["id"] = store.Orders.Count;
                order["numero"] = store.Orders.Count;
            }
            Console.WriteLine($"Pedido {order["id"]}: {order.ToJsonString()}");
            return Results.Json(new { id = (int)order["id"]!, numero = (int)order["numero"]! });
        });

        app.MapPost("/api/getHtmlInvoice", (JsonObject request) =>
        {
            var order = store.Orders.FirstOrDefault(o => (int?)o["id"] == (int?)request["IdInvoice"]);
            if (order == null) return Results.NotFound();
            var receipt = Receipt(order, store.ByUuid((string?)order["UUID"])?["business"]);
            return Results.Json(new { html = Html(receipt, (string?)request["IsPersonalized"]), json = JsonSerializer.Serialize(receipt) });
        });

        app.MapPost("/online/startTransactionForm", (JsonObject form, HttpRequest http) =>
        {
            var id = Guid.NewGuid().ToString("N");
            var transaction = form["parameters"]!.AsObject();
            lock (store) store.Transactions[id] = transaction;
            Console.WriteLine($"Pago {id}: {transaction["transaction"]!["transactionAmount"]} céntimos, {transaction["transaction"]!["shownConcept"]}");
            return Results.Json(new { requestID = id, sessionUUID = Guid.NewGuid().ToString(), transactionURL = $"{http.Scheme}://{http.Host}/online/transaction/{id}" });
        });

        app.MapGet("/online/transaction/{id}", (string id) =>
        {
            if (!store.Transactions.TryGetValue(id, out var transaction)) return Results.NotFound();
            var back = (string)transaction["merchant"]!["merchantResultRedirectURL"]!;
            back += (back.Contains('?') ? "&" : "?") + "requestID=" + id;
            var amount = ((int)transaction["transaction"]!["transactionAmount"]! / 100.0).ToString("F2", CultureInfo.InvariantCulture);
            return Results.Content($"<!DOCTYPE html><html><body><h1>Pasarela de pago (stand-in)</h1><p id=\"concept\">{WebUtility.HtmlEncode((string?)transaction["transaction"]!["shownConcept"])}</p>" +
                $"<p id=\"amount\">{amount} €</p><a id=\"pay\" href=\"{WebUtility.HtmlEncode(back)}\">Pagar</a></body></html>", "text/html; charset=utf-8");
        });
        return app;
    }

    static Dictionary<string, object> Receipt(JsonObject order, JsonNode? business)
    {
        var detail = new List<Dictionary<string, string>>();
        double subtotal = 0, total = 0, count = 0;
        var orders = order["Orders"]!;
        foreach (var item in orders["itemsFactura"]!.AsArray())
        {
            var lines = new[] { item! }.Concat(item!["modifications"]!.AsArray().Select(m => m!)).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                var units = i == 0 ? (double)lines[i]["cantidad"]! : (double)item["cantidad"]!;
                var net = (double?)lines[i]["unit_price_without_tax"] ?? 0;
                var gross = net * (1 + ((double?)lines[i]["tax"] ?? 0) / 100);
                subtotal += net * units;
                total += gross * units;
                if (i == 0) count += units;
                detail.Add(new()
                {
                    ["codigo"] = $"{lines[i]["idarticulo"]}", ["nommaquina"] = (i == 0 ? "" : "+ ") + lines[i]["article"]!["name"],
                    ["unid"] = Money(units), ["importe"] = Money(gross), ["importeneto"] = Money(net), ["total"] = Money(gross * units), ["observacion"] = ""
                });
            }
        }
        return new()
        {
            ["cabecera"] = (string?)business?["businessname"] ?? "", ["dir"] = (string?)business?["dir"] ?? "", ["numero"] = $"{order["numero"]}",
            ["mesa"] = $"{orders["idtable"]}", ["fecha"] = (string?)orders["fecha"] ?? "", ["obs"] = (string?)order["TicketName"] ?? "",
            ["subtotal"] = Money(subtotal), ["impuestos"] = Money(total - subtotal), ["importe"] = Money(total), ["articlescount"] = count, ["detalle"] = detail,
            ["baseimponible"] = new[] { new Dictionary<string, string> { ["basei"] = Money(subtotal), ["igic"] = Money(total - subtotal), ["total"] = Money(total) } },
            ["cobros"] = new[] { new Dictionary<string, string> { ["tratamiento"] = "Tarjeta", ["importe"] = Money(total), ["devolucion"] = Money(0) } }
        };
    }

    static string Money(double value) => value.ToString("F2", CultureInfo.InvariantCulture);

    static string Html(Dictionary<string, object> receipt, string? personalized)
    {
        string E(object? text) => WebUtility.HtmlEncode($"{text}");
        var html = new StringBuilder($"<div class=\"p-3\"><h4 class=\"text-center\">{E(receipt["cabecera"])}</h4><p class=\"text-center small\">{E(receipt["dir"])}</p>");
        html.Append($"<p>Ticket nº {E(receipt["numero"])} - Mesa {E(receipt["mesa"])}<br>{E(receipt["fecha"])}</p>");
        if (!string.IsNullOrWhiteSpace(personalized)) html.Append($"<p class=\"small\">{E(personalized).Replace("\r\n", "<br>")}</p>");
        html.Append("<table class=\"table table-sm\"><tr><th>Uds</th><th>Artículo</th><th>Precio</th><th>Total</th></tr>");
        foreach (var line in (List<Dictionary<string, string>>)receipt["detalle"])
            html.Append($"<tr><td>{E(line["unid"])}</td><td>{E(line["nommaquina"])}</td><td>{E(line["importe"])}</td><td>{E(line["total"])}</td></tr>");
        html.Append($"</table><p>Base imponible: {E(receipt["subtotal"])} €<br>Impuestos: {E(receipt["impuestos"])} €<br><b>Total: {E(receipt["importe"])} €</b></p></div>");
        return html.ToString();
    }
}
