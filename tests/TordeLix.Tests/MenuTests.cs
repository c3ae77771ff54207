/*
 * Covers MenuPremium once the landing has cached the demo restaurant: groups, families and
 * articles with prices and allergen icons, the cart badge, the footer, the order status toast and
 * the waiter call. Where a test needs other data, it edits the cached settings, cart or order keys
 * in local storage before rendering, since the menu reads them from there.
 */
using Bunit;
using TordeLix.Models.Cart;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Settings;
using TordeLix.Pages.Premium;
using TordeLix.Shared;

namespace TordeLix.Tests;

public class MenuTests(BackendFixture backend) : AppTest(backend)
{
    [Fact]
    public void Menu_ShowsTheCachedGroupsFamiliesAndArticles()
    {
        OpenLanding("demo");
        var menu = Render<MenuPremium>();

        Assert.Equal(["Comida", "Bebidas"], menu.FindAll("[id^=group-] p").Select(p => p.TextContent));
        Assert.Equal(["Entrantes", "Hamburguesas", "Refrescos", "Cafés"], menu.FindAll("[id^=item-] p").Select(p => p.TextContent));
        Assert.Equal("Croquetas", menu.Find("[id='Name+101']").TextContent);
        // The article price shows a dot, unlike the comma used in the badge total.
        Assert.Equal("6.50€", menu.Find("[id='Price+101']").TextContent);
        var allergens = menu.Find("[id='Name+101']").ParentElement!.QuerySelectorAll("img").Select(img => img.GetAttribute("src"));
        // Allergen icons follow the article name in this order, and the vegan icon marks article
        // 102.
        Assert.Equal(["/img/gluten.png", "/img/eggs.png", "/img/milk.png"], allergens);
        Assert.Contains("/img/vegan.png", menu.Find("[id='Name+102']").ParentElement!.InnerHtml);
        Assert.True(Browser.WasCalled("MenuIsLoadedPremium"));
    }

    [Fact]
    public void Menu_WithNoMenuCached_SaysSo()
    {
        // No landing was opened, so no root-<slug> menu is cached.
        var menu = Render<MenuPremium>();

        Assert.Contains("No se ha encontrado ningún menú", menu.Markup);
    }

    [Fact]
    public void Menu_WithACart_ShowsItsCountAndTotalInTheBadge()
    {
        OpenLanding("demo");
        var croquetas = LocalStorage.GetItem<Root>("root-demo")!.Groups![0].Families![0].Articles[0];
        croquetas.Quantity = 2;
        var cart = new Cart { cartItems = [new CartItem(croquetas, [])] };
        TordeLix.Utils.Utilities.SeeWhatsInCart(cart);
        LocalStorage.SetItem("cartList", cart);

        var menu = Render<MenuPremium>();

        // 2 × 6.50 = 13,00, shown with a comma after a double space.
        Assert.Equal("2 artículos:  13,00€", menu.Find("#rightBottomCircle span").TextContent);
        menu.Find("#rightBottomCircle").Click();
        Assert.EndsWith("/cartpremium", Navigation.Uri);
    }

    [Fact]
    public void Menu_FooterFallsBackToTheBusinessInfo()
    {
        OpenLanding("demo");
        var menu = Render<MenuPremium>();
        // With no footer text set, the footer shows the phone and address, then the current year
        // and business name.
        Assert.Contains($"910000000 Calle Mayor 1, Madrid <br> @{DateTime.Now.Year} Restaurante Demo", menu.Markup);

        var setting = LocalStorage.GetItem<SettingsModel>("setting-demo")!;
        setting.FooterText = "Gracias por su visita";
        // With a footer text set and no phone or address, the line starts at the year and name,
        // and "Desarrollado" follows.
        setting.Tlf = setting.Dir = null!;
        LocalStorage.SetItem("setting-demo", setting);
        menu = Render<MenuPremium>();
        Assert.Contains($"@{DateTime.Now.Year} Restaurante Demo <br> Desarrollado", menu.Markup);
    }

    [Fact]
    public void Menu_AfterAnOrder_ShowsItsStatusWithTheNumber()
    {
        OpenLanding("demo");
        LocalStorage.SetItem("OrderResult", true);
        LocalStorage.SetItem("OrderNumber", "0042");

        var menu = Render<MenuPremium>();

        Assert.Contains("Tu pedido con el número 0042 ha sido enviado con éxito", menu.Markup);
        menu.Find("button.btn-success").Click();
        // The toast's button removes the status block.
        Assert.DoesNotContain("Estado del pedido", menu.Markup);
    }

    [Theory]
    [InlineData(true, "0007", "Tu pedido con el número 0007 ha sido enviado con éxito y se está preparando. ¡Gracias!")]
    [InlineData(true, null, "Tu pedido ha sido enviado con éxito. ¡Gracias!")]
    [InlineData(false, "0007", "Lo sentimos, no pudimos procesar tu pedido en este momento. Por favor, inténtalo de nuevo más tarde.")]
    public void OrderStatusToast_SaysHowTheOrderWent(bool result, string? number, string message)
    {
        // When no number is stored, the success message omits it. A false result gives the apology
        // whatever the number.
        if (number != null) LocalStorage.SetItem("OrderNumber", number);

        var toast = Render<OrderStatusToast>(parameters => parameters.Add(p => p.Result, result));

        Assert.Equal(message, toast.Find("p.small").TextContent);
    }

    [Fact]
    public void WaiterCall_SendsTheMessageWithTheTable()
    {
        OpenLanding("demo");
        // The stored table number is appended to the chosen message.
        LocalStorage.SetItem("table", 7);
        LocalStorage.SetItem("idFactura", 1);
        var menu = Render<MenuPremium>();

        Click(menu, "#waiterModal button", "Necesito la cuenta");

        // Waits for a waiterCall interop call with true as its first argument, then checks the
        // text the backend kept.
        Eventually(() => Assert.Contains(Browser.Calls.ToList(), c => c.Name == "waiterCall" && (bool)c.Args[0]! == true));
        Assert.Contains("Necesito la cuenta en la mesa 7", Backend.Store.WaiterCalls);
    }
}
