/*
 * Places an order through the backend, stores its id and a customer name in local storage, then
 * renders the premium ticket page and checks the printed HTML and the PDF download call.
 */
using Bunit;
using Newtonsoft.Json.Linq;
using TordeLix.Pages.Premium;
using TordeLix.Utils;

namespace TordeLix.Tests;

public class TicketTests(BackendFixture backend) : AppTest(backend)
{
    [Fact]
    public void Ticket_ShowsTheBackendsHtmlForTheOrderAndDownloadsIt()
    {
        OpenLanding("demo");
        // A net price of 1.20 / 1.07 at 7 % tax is 1.20 per unit, so two units give the 2.40 total
        // asserted below.
        var order = new
        {
            UUID = "demo-uuid",
            Orders = new
            {
                idtable = 4,
                itemsFactura = new[] { new { idarticulo = 402, article = new { name = "Café solo" }, cantidad = 2, unit_price_without_tax = 1.20 / 1.07, tax = 7.0, modifications = Array.Empty<object>() } }
            }
        };
        var placed = JObject.Parse(Utilities.MakeRequestAsync("Billing/CreateOrUpdateGeneral", HttpMethod.Post, order).Result.Content.ReadAsStringAsync().Result);
        // The id from the backend's response ties the rendered ticket to this order.
        LocalStorage.SetItem("idFactura", (int)placed["id"]!);
        LocalStorage.SetItemAsString("personalizedTicket", "Ana López");

        var ticket = Render<TicketPremium>();

        // Waits until the download button appears, since the ticket's content arrives
        // asynchronously.
        ticket.WaitForAssertion(() => Assert.Contains("Descargar ticket", ticket.Markup), Wait);
        var html = ticket.Find("#htmlToPrint").InnerHtml;
        Assert.Contains("Restaurante Demo", html);
        Assert.Contains("Mesa 4", html);
        Assert.Contains("Café solo", html);
        Assert.Contains("Ana López", html);
        Assert.Contains("Total: 2.40 €", html);
        Click(ticket, "button", "Descargar ticket");
        Assert.True(Browser.WasCalled("GeneratePDF"));
    }
}
