/*
 * Drives the cart page with a cart built directly in storage. The landing caches the demo menu,
 * two articles are taken from it, Utilities.SeeWhatsInCart fills the totals, and the cart is saved
 * as cartList before CartPremium renders. One test presses the plus, minus and trash links and
 * checks the shown total and the stored lines. The other pays through the stub gateway, follows
 * its return link, and checks both the order the stub backend received and the keys the app leaves
 * in local storage.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Bunit;
using TordeLix.Models.Cart;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Pages.Premium;
using TordeLix.Utils;

namespace TordeLix.Tests;

public class CartTests(BackendFixture backend) : AppTest(backend)
{
    // Croquetas (6.50) x2 and a combo menu (8.00) with a drink (1.00), as the article pop-up stores them.
    IRenderedComponent<CartPremium> OpenCart()
    {
        OpenLanding("demo");
        var articles = LocalStorage.GetItem<Root>("root-demo")!.Groups!.SelectMany(g => g.Families!).SelectMany(f => f.Articles).ToList();
        var croquetas = articles.Single(a => a.Id == 101);
        croquetas.Quantity = 2;
        var combo = articles.Single(a => a.Id == 201);
        combo.Quantity = 1;
        // Removing the group's first item leaves the single drink this line carries, which the
        // order later sends as its one modification.
        var drink = JsonConvert.DeserializeObject<RootCombinado>(combo.Combineds!)!.Combinados![0];
        drink.Items.RemoveAt(0);
        var cart = new Cart { cartItems = [new CartItem(croquetas, []), new CartItem(combo, [drink])] };
        // Fills NumberOfItems and Total before saving: 2 × 6.50 + 8.00 + 1.00 = 22.00.
        Utilities.SeeWhatsInCart(cart);
        LocalStorage.SetItem("cartList", cart);
        Navigation.NavigateTo("/cartpremium");
        return Render<CartPremium>();
    }

    /// <summary>
    /// Reads the figure after "Total:" in its Spanish form, e.g. "22,00".
    /// </summary>
    static string Total(IRenderedComponent<CartPremium> cart) => Regex.Match(cart.Markup, @"Total: ([\d,]+) €").Groups[1].Value;

    /// <summary>
    /// Inside the bordered block of the named line, link 0 lowers the quantity and removes the line
    /// at one unit, while link 1 raises it.
    /// </summary>
    static void Press(IRenderedComponent<CartPremium> cart, string line, int button) =>
        cart.FindAll("div.border-dark").First(div => div.TextContent.Contains(line)).QuerySelectorAll("a.text-dark")[button].Click();

    [Fact]
    public void Cart_PlusMinusAndTrashChangeTheLinesAndTotal()
    {
        var cart = OpenCart();
        Assert.Equal("22,00", Total(cart));
        Assert.Contains("Modificar", cart.Markup);
        // 9,00€ is the combo line: 8.00 plus its 1.00 drink.
        Assert.Contains("9,00€", cart.Markup);

        Press(cart, "Croquetas", 1);
        // 3 × 6.50 + 9.00 = 28.50.
        Assert.Equal("28,50", Total(cart));
        Assert.Equal(3, LocalStorage.GetItem<Cart>("cartList")!.cartItems.Single(i => i.article.Id == 101).article.Quantity);

        Press(cart, "Croquetas", 0);
        Press(cart, "Croquetas", 0);
        // After two minuses: 1 × 6.50 + 9.00 = 15.50.
        Assert.Equal("15,50", Total(cart));

        Press(cart, "Croquetas", 0);
        Assert.Equal("9,00", Total(cart));
        Assert.DoesNotContain("Croquetas", cart.Markup);
        Assert.Single(LocalStorage.GetItem<Cart>("cartList")!.cartItems);

        // Removing the last line empties the stored cart, zeroes its count and total, and sends
        // the diner back to the menu.
        Press(cart, "Menú hamburguesa", 0);
        var empty = LocalStorage.GetItem<Cart>("cartList")!;
        Assert.Empty(empty.cartItems);
        Assert.Equal((0, 0.0), (empty.NumberOfItems, empty.Total));
        Assert.EndsWith("/menupremium", Navigation.Uri);
    }

    [Fact]
    public void Checkout_PaysThroughTheGatewayAndPlacesTheOrder()
    {
        var cart = OpenCart();
        var payments = Backend.Store.Transactions.Count;
        Click(cart, "button", "Confirmar pedido");
        // Without a table number, payment does not start: the page stays on the cart and no
        // transaction reaches the gateway.
        Click(cart, "button", "Pagar ahora");
        Assert.EndsWith("/cartpremium", Navigation.Uri);
        Assert.Equal(payments, Backend.Store.Transactions.Count);

        cart.Find("input[type=number]").Change("7");
        Click(cart, "button", "Pagar ahora");
        // The move to the gateway comes after the request to the stub, so it is awaited with
        // retries.
        Eventually(() => Assert.Contains("/online/transaction/", Navigation.Uri));
        var payment = Backend.Store.Transactions.Values.Last()["transaction"]!;
        // The amount is sent in cents: 22.00 € gives 2200.
        Assert.Equal(2200, (int)payment["transactionAmount"]!);
        Assert.Equal("Pedido en mesa 7", (string)payment["shownConcept"]!);

        // The gateway's page sends the browser back to the cart with the request's id.
        var page = new HttpClient().GetStringAsync(Navigation.Uri).Result;
        // Follows the page's Pagar link, which is the cart's return address with requestID
        // appended.
        Navigation.NavigateTo(Regex.Match(page, "href=\"([^\"]+)\"").Groups[1].Value);
        Assert.Contains("cartpremium?requestID=", Navigation.Uri);
        var back = Navigation.Uri;
        // Rendering the cart with a requestID in its address places the order and then moves on to
        // the ticket page.
        Render<CartPremium>();
        Eventually(() => Assert.EndsWith("/ticketpremium", Navigation.Uri));

        var order = Backend.Store.Orders.Last();
        Assert.Equal(7, (int)order["Orders"]!["idtable"]!);
        var lines = order["Orders"]!["itemsFactura"]!.AsArray();
        Assert.Equal(2, (int)lines[0]!["cantidad"]!);
        // Prices are sent without tax. The expected value is 6.50 / 1.07 ≈ 6.0748, checked to six
        // decimals.
        Assert.Equal(6.50 / 1.07, (double)lines[0]!["unit_price_without_tax"]!, 6);
        var drink = lines[1]!["modifications"]!.AsArray().Single()!;
        Assert.Equal("Refresco", (string)drink["article"]!["name"]!);
        Assert.Equal(1.00 / 1.07, (double)drink["unit_price_without_tax"]!, 6);
        // The app keeps the backend's id and number, marks the order as sent, and removes
        // cartList.
        Assert.Equal((int)order["id"]!, LocalStorage.GetItem<int>("idFactura"));
        Assert.Equal($"{order["numero"]}", LocalStorage.GetItem<string>("OrderNumber"));
        Assert.True(LocalStorage.GetItem<bool>("OrderResult"));
        Assert.Null(LocalStorage.GetItem<Cart>("cartList"));
        // The order also reaches the backend as a waiter call asking to print it, carrying the new
        // id.
        Assert.Contains($"function#printall#{order["id"]}", Backend.Store.WaiterCalls);
        // The restaurant's zone is UTC+0, whatever the device's clock.
        Assert.InRange(DateTime.Parse((string)order["Orders"]!["fecha"]!), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

        // Going back to the gateway's return address shows the empty cart and orders nothing again.
        Navigation.NavigateTo(back);
        var again = Render<CartPremium>();
        // The cart is read afresh from storage, where cartList no longer exists, so it totals
        // 0,00.
        Assert.Equal("0,00", Total(again));
        Assert.Contains("Confirmar pedido", again.Markup);
    }
}
