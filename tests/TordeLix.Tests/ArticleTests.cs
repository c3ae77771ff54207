/*
 * Exercises the article pop-up of the premium menu: a plain article ordered with a quantity and
 * then added again, and a combo whose obligatory drink group must be chosen before Siguiente and
 * the order button work. Each test opens the demo landing so the menu is cached, renders
 * MenuPremium and clicks an article tile to open the pop-up. Results are read from the cart saved
 * as cartList in local storage.
 */
using Bunit;
using TordeLix.Models.Cart;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Pages.Premium;

namespace TordeLix.Tests;

public class ArticleTests(BackendFixture backend) : AppTest(backend)
{
    IRenderedComponent<MenuPremium> OpenArticle(string name)
    {
        OpenLanding("demo");
        var menu = Render<MenuPremium>();
        Click(menu, ".grid-item", name);
        return menu;
    }

    [Fact]
    public void Article_OrderedTwice_AddsToItsCartLine()
    {
        var menu = OpenArticle("Croquetas");
        // The second text-dark paragraph in the footer raises the count, and two presses take it
        // from 1 to 3.
        menu.FindAll(".modal-footer p.text-dark")[1].Click();
        menu.FindAll(".modal-footer p.text-dark")[1].Click();
        Assert.Equal("3", menu.Find("#numberOfItems").TextContent);
        menu.Find(".modal-footer button.btn-success").Click();

        var cart = LocalStorage.GetItem<Cart>("cartList")!;
        Assert.Equal(3, cart.cartItems.Single().article.Quantity);
        // 3 × 6.50 = 19.5.
        Assert.Equal(19.5, cart.Total);
        Assert.Contains("3 artículos", menu.Find("#rightBottomCircle span").TextContent);

        // Ordering the same article again adds to its existing line instead of making a second
        // one: 3 + 1 = 4 units, and 4 × 6.50 = 26.
        Click(menu, ".grid-item", "Croquetas");
        menu.Find(".modal-footer button.btn-success").Click();
        cart = LocalStorage.GetItem<Cart>("cartList")!;
        Assert.Equal(4, cart.cartItems.Single().article.Quantity);
        Assert.Equal(26, cart.Total);
    }

    [Fact]
    public void Combo_ObligatoryChoiceFirst_ThenOrderedWithItsChoices()
    {
        var menu = OpenArticle("Menú hamburguesa");
        var order = () => menu.Find(".modal-footer button.btn-success");
        Assert.True(order().HasAttribute("disabled"));

        Click(menu, ".modal-footer button", "Siguiente");
        // Pressing Siguiente with no drink picked raises a browser alert and stays on the Bebida
        // group.
        Assert.Contains(Browser.Calls, c => c.Name == "alert");
        Assert.Contains("Bebida", menu.Find(".combineds p.text-uppercase").TextContent);

        menu.Find("#comboDiv-502").Click();
        Click(menu, ".modal-footer button", "Siguiente");
        Assert.Contains("Extras", menu.Find(".combineds p.text-uppercase").TextContent);
        // Once the obligatory group is met, the order button is enabled, even while the optional
        // Extras group is showing.
        Assert.False(order().HasAttribute("disabled"));

        menu.Find("#comboDiv-503").Click();
        menu.Find("#comboDiv-504").Click();
        Assert.Contains("comboDiv-504", Browser.MarkedCombos);
        order().Click();

        var line = LocalStorage.GetItem<Cart>("cartList")!.cartItems.Single();
        // Choices are kept per group, in the order they were picked: drink 502, then extras 503
        // and 504.
        Assert.Equal([[502], [503, 504]], line.selectedCombined.Select(c => c.Items.Select(i => i.Idarticulo)));
        // The combo at 8 plus the drink at 1 plus extras at 0.50 and 0.75 gives 10.25.
        Assert.Equal(8 + 1 + 0.5 + 0.75, LocalStorage.GetItem<Cart>("cartList")!.Total);
    }

    [Fact]
    public void Combo_PedirWaitsForEveryObligatoryGroup_CountingItsDifferentPicks()
    {
        OpenLanding("demo");
        var root = LocalStorage.GetItem<Root>("root-demo")!;
        var combo = root.Groups!.SelectMany(g => g.Families!).SelectMany(f => f.Articles).Single(a => a.Id == 201);
        // Raising UNIDS in the cached combo JSON makes the drink group need two picks. The edited
        // menu is saved back before rendering, so the pop-up reads the changed version.
        combo.Combineds = combo.Combineds!.Replace("\"UNIDS\": 1", "\"UNIDS\": 2"); // two drinks
        LocalStorage.SetItem("root-demo", root);
        var menu = Render<MenuPremium>();
        Click(menu, ".grid-item", "Menú hamburguesa");
        var order = () => menu.Find(".modal-footer button.btn-success");

        menu.Find("#combSquare-Extras").Click();
        menu.Find("#comboDiv-503").Click();
        // Picks from Extras alone leave the button disabled, because Bebida still lacks its picks.
        Assert.True(order().HasAttribute("disabled"));

        menu.Find("#combSquare-Bebida").Click();
        menu.Find("#comboDiv-501").Click();
        menu.Find("#comboDiv-502").Click();
        // Two different drinks, 501 and 502, meet UNIDS 2 and enable the button.
        Assert.False(order().HasAttribute("disabled"));
    }
}
