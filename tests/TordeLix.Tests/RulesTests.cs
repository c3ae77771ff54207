/*
 * Runs unit checks of Utilities helpers: cart counting and totals, allergen image names, and the
 * settings lookup against the stub backend.
 */
using TordeLix.Models.Cart;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Utils;

namespace TordeLix.Tests;

public class RulesTests(BackendFixture backend) : AppTest(backend)
{
    [Fact]
    public void SeeWhatsInCart_CountsAndAddsPricesWithCommaOrDotAndComboPricesTimesTheQuantity()
    {
        var extra = new Combinado { Nombre = "Extras", Items = [new ElementosCombinado { PVP = "0,50" }, new ElementosCombinado { PVP = "0.25" }] };
        var cart = new Cart
        {
            cartItems =
            [
                new CartItem(new Article { Sale_price = "3,50", Quantity = 2 }, [extra]),
                new CartItem(new Article { Sale_price = "1.20", Quantity = 1 }, []),
            ]
        };

        Utilities.SeeWhatsInCart(cart);

        Assert.Equal(3, cart.NumberOfItems);
        // The count sums quantities, 2 + 1 = 3. The total reads prices with a comma or a dot and
        // multiplies the extras by the quantity: 7.00 + 1.50 + 1.20 = 9.70.
        Assert.Equal(2 * 3.50 + 2 * (0.50 + 0.25) + 1.20, cart.Total, 9);
    }

    [Fact]
    public void GetAllergenImage_MapsKnownKeysOnly()
    {
        Assert.Equal("crustaceans.png", Utilities.GetAllergenImage("crustaceos"));
        // A key not in the table gives an empty string, not null.
        Assert.Equal(string.Empty, Utilities.GetAllergenImage("chocolate"));
    }

    [Fact]
    public async Task GetSettings_OfAnUnknownSlug_IsNull()
    {
        // An unknown slug gives null, while the demo slug returns its settings.
        Assert.Null(await Utilities.GetSettings("nope"));
        Assert.Equal("demo-uuid", (await Utilities.GetSettings("demo"))!.Uuid);
    }
}
