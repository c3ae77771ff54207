/*
 * Holds one cart line: an article plus the chosen combos. The JSON-marked constructor builds a new
 * Article from the given article's fields. The parameterless constructor leaves both properties
 * unset.
 */
using TordeLix.Models.RestaurantMenu;
using Newtonsoft.Json;

namespace TordeLix.Models.Cart {
    public class CartItem {
        public Article article { get; set; }
        public List<Combinado> selectedCombined { get; set; }
        [JsonConstructor]
        public CartItem(Article article, List<Combinado> selectedCombs) {
            // Throws if article is null, because its fields are read directly. The cart keeps its
            // own Article instance, not the caller's.
            this.article = new Article() {
                Id = article.Id,
                Quantity = article.Quantity,
                Name = article.Name,
                Featured = article.Featured,
                Description = article.Description,
                Sale_price = article.Sale_price,
                Imagen = article.Imagen,
                Calories = article.Calories,
                Vegan = article.Vegan,
                Vegetarian = article.Vegetarian,
                Combineds = article.Combineds,
                Allergens_list = article.Allergens_list,
                Tax = article.Tax,
            };
            // Stores the caller's list reference as is, so later changes to that list show here.
            selectedCombined = selectedCombs;
        }
        public CartItem() {
        }
    }
}
