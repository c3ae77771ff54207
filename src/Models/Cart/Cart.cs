/*
 * Holds the chosen cart items; SeeWhatsInCart in Utilities recomputes Total and NumberOfItems from
 * cartItems.
 */
using TordeLix.Models.RestaurantMenu;

namespace TordeLix.Models.Cart;

public class Cart
{
    public List<CartItem> cartItems { get; set; } = new List<CartItem>(); // Lista para almacenar los CartItems
    public double Total { get; set; }
    public int NumberOfItems { get; set; }
}
