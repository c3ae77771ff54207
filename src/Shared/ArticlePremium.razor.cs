/*
 * Shows one menu article in a popup, lets the user choose a quantity and its combined options, and
 * writes the result to a cart kept in local storage under "cartList". On first render it loads
 * per-restaurant settings, the menu tree and the cart, and snapshots any cart item being edited.
 * Checkbox clicks update selectedCombinedList, and RefreshRemainingCombineds then recomputes the
 * confirmed flag and redraws selections through JavaScript. SelectArticleToCart adds the article
 * only while confirmed is true, replacing the edited cart entry, then closes through OnClose. The
 * previous and next buttons move between combined groups only when the current group passes
 * VerificarCombinado.
 */
using TordeLix.Models.Cart;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Settings;
using TordeLix.Resources;
using TordeLix.Utils;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;

namespace TordeLix.Shared
{
    public partial class ArticlePremium : LayoutComponentBase
    {
        #region Parameters
        [Inject]
        private IJSRuntime jsRuntime { get; set; }
        [Inject]
        private IStringLocalizer<IconsResource> Localizer { get; set; }
        [Inject]
        private ISessionStorageService sessionStorage { get; set; }
        [Inject]
        private ISyncLocalStorageService localStorage { get; set; }
        [Parameter]
        public Article article { get; set; } = new Article();
        [Parameter]
        public bool isFromCart { get; set; }
        [Parameter]
        public EventCallback OnClose { get; set; }
        [Parameter]
        public List<Combinado> selectedCombinedList { get; set; }
        [Parameter]
        public CartItem cartItemSelected { get; set; }
        #endregion
        #region Fields
        private int newQuantity { get; set; }
        private Root root { get; set; }
        private SettingsModel setting { get; set; }
        private RootCombinado rootCombinado { get; set; }
        private Combinado currentCombinado { get; set; }
        private Cart cart { get; set; }
        /// <summary>
        /// JSON snapshot of cartItemSelected taken on first render, before any checkbox edits.
        /// SelectArticleToCart compares it with each serialized cart item to find and remove the
        /// entry being edited.
        /// </summary>
        private string oldCartItemSelected { get; set; }
        public bool voiceOn;
        private string path;
        /// <summary>
        /// Starts true so an article without combineds can be added, because
        /// RefreshRemainingCombineds returns early for such articles and never changes it.
        /// </summary>
        private bool confirmed = true;
        #endregion
        #region Methods
        protected override void OnInitialized()
        {
            newQuantity = 1; //we always start at 1

            // A null list from the parent becomes empty, so the later FirstOrDefault, Add and
            // Count calls on it can run.
            selectedCombinedList ??= new List<Combinado>();

            if (!string.IsNullOrEmpty(article.Combineds))
            {
                // Combineds holds JSON text; the first group it lists is the one shown first in
                // the popup.
                rootCombinado = JsonConvert.DeserializeObject<RootCombinado>(article.Combineds);
                currentCombinado = rootCombinado.Combinados.FirstOrDefault();
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Settings and menu are stored per restaurant, with keys built from the stored
                // "uri" value, such as "setting-" followed by that value.
                var restaurantURI = localStorage.GetItemAsString("uri");
                setting = localStorage.GetItem<SettingsModel>("setting-" + restaurantURI);

                root = localStorage.GetItem<Root>("root-" + restaurantURI);
                voiceOn = localStorage.GetItem<bool?>("voiceOn").GetValueOrDefault();

                //Get cart or create it
                cart = localStorage.GetItem<Cart>("cartList") ?? new Cart();

                //store cart item in case it comes from there as a string jic
                if (cartItemSelected != null)
                {
                    // Taken here, before the user changes anything, so the string still matches
                    // the copy saved in the cart.
                    oldCartItemSelected = JsonConvert.SerializeObject(cartItemSelected);
                }

                path = FindGroupAndFamilyNames();

                if (voiceOn)
                {
                    // When voice is on, the article name and sale price are spoken through the
                    // page's TextToAudio function.
                    await jsRuntime.InvokeVoidAsync("TextToAudio", article.Name + "..." + article.Sale_price);
                }

                // Runs once on first render so that combined options already in
                // selectedCombinedList, for example when editing a cart item, appear checked and
                // confirmed starts from the right value.
                RefreshRemainingCombineds();

                this.StateHasChanged();
            }
        }
        /// <summary>
        /// Recomputes confirmed first; if a required group is incomplete the method returns without
        /// touching the cart and the popup stays open.
        /// </summary>
        private async void SelectArticleToCart()
        {
            if (!string.IsNullOrEmpty(article.Combineds))
            {
                RefreshRemainingCombineds();
            }

            if (!confirmed)
            {
                return;
            }

            // When editing a cart item with combineds, the old entry is removed so the edited
            // selection replaces it instead of being added next to it. The break stops the loop
            // right after Remove, before the enumerator would move past a changed list.
            if (cartItemSelected != null && !string.IsNullOrEmpty(article?.Combineds) && !string.IsNullOrEmpty(oldCartItemSelected))
            {
                foreach (var item in cart.cartItems)
                {
                    if (oldCartItemSelected.Equals(JsonConvert.SerializeObject(item)))
                    {
                        cart.cartItems.Remove(item);
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(article?.Combineds))
            {
                // The new quantity is added to any matching line's quantity: choosing 2 when the
                // matching line holds 3 stores 5.
                article.Quantity = newQuantity + (cart.cartItems.Find(x => x.article.Id == article?.Id && x.selectedCombined.Equals(selectedCombinedList))?.article.Quantity ?? 0);
                modifyItemInCart(article, selectedCombinedList);
            }
            else
            {
                // Without combineds only the article Id is matched, so repeated adds build up in
                // one line, which modifyItemInCart then replaces.
                article.Quantity = newQuantity + (cart.cartItems.Find(x => x.article.Id == article?.Id)?.article.Quantity ?? 0);
                modifyItemInCart(article, selectedCombinedList);
            }

            await CloseComponent();
        }
        /// <summary>
        /// Takes the quantity already summed by the caller. Articles with combineds are always
        /// appended as a separate line; plain articles replace any line with the same Id.
        /// </summary>
        private async void modifyItemInCart(Article article, List<Combinado> combineds)
        {
            CartItem cartArticle = null;

            if (cart == null)
            {
                cart = new Cart();
            }

            //if the thing they picked has combineds, we need to add it as a new item into the cart
            if (!string.IsNullOrEmpty(article.Combineds))
            {
                cart.cartItems.Add(new CartItem(article, combineds));
            }
            else
            {
                //if it doesnt have combineds, we need to add it as the sum of the articles
                cartArticle = cart.cartItems.FirstOrDefault(c => c.article.Id == article.Id);
                // When no line has this Id, cartArticle is null and Remove finds nothing to
                // delete.
                cart.cartItems.Remove(cartArticle);

                cart.cartItems.Add(new CartItem(article, new List<Combinado>()));
            }

            Utilities.SeeWhatsInCart(cart);
            // Saved under the same key read on first render, so the next popup sees this cart.
            localStorage.SetItem("cartList", cart);
        }
        /// <summary>
        /// The lower bound is 1 and there is no upper bound; the new value is pushed to the page
        /// element "numberOfItems" because the count is shown there, outside Blazor binding.
        /// </summary>
        private async void ChangeQuantity(bool sum)
        {
            if (!sum)
            {
                if (newQuantity > 1)
                {
                    newQuantity = newQuantity - 1;
                }
            }
            else
            {
                newQuantity = newQuantity + 1;
            }

            await jsRuntime.InvokeVoidAsync("SetQuantity", newQuantity, "numberOfItems");
        }
        private async void CheckboxChanged(ElementosCombinado eleCom, Combinado combinado)
        {
            // With settings loaded and Premium equal to 0, clicks on combined options are ignored;
            // when settings are missing the click still goes through.
            if(setting != null)
            {
                if (setting.Premium == 0)
                {
                    return;
                }
            }

            // Whether an option is selected is read from the page: an element whose border equals
            // this style string counts as selected, so the click deselects it.
            var isBackgroundRed = await jsRuntime.InvokeAsync<bool>("eval", $"document.getElementById('comboDiv-{eleCom.Idarticulo}').style.border === '3px solid rgb(220, 53, 69)'");

            if (isBackgroundRed)
            {
                Combinado combinadoSeleccionado = selectedCombinedList.FirstOrDefault(c => c.Nombre == combinado.Nombre);
                if (combinadoSeleccionado != null)
                {
                    // Removes every copy of this option from its group; a group left empty is
                    // dropped so no empty group stays in the list.
                    combinadoSeleccionado.Items.RemoveAll(item => item.Idarticulo == eleCom.Idarticulo);
                    if (combinadoSeleccionado.Items.Count == 0)
                    {
                        selectedCombinedList.Remove(combinadoSeleccionado);
                    }
                }
            }
            else
            {
                Combinado combinadoSeleccionado = selectedCombinedList.FirstOrDefault(c => c.Nombre == combinado.Nombre);
                if (combinadoSeleccionado == null)
                {
                    // Si no existe el combinado, crearlo y añadir el item
                    combinadoSeleccionado = new Combinado
                    {
                        Nombre = combinado.Nombre,
                        Items = new List<ElementosCombinado>
                        {
                            new ElementosCombinado
                            {
                                Idarticulo = eleCom.Idarticulo,
                                Articulo = eleCom.Articulo,
                                PVP = eleCom.PVP,
                                Tax = eleCom.Tax,
                                Saltar = eleCom.Saltar,
                                Unids = eleCom.Unids,
                                Imagen = eleCom.Imagen
                            }
                        }
                    };
                    selectedCombinedList.Add(combinadoSeleccionado);
                }
                else
                {
                    // The first item's Unids caps the group: with Unids 2 and two items already
                    // chosen, a third click adds nothing. Groups this method creates start with
                    // one item and are dropped once empty.
                    if (combinadoSeleccionado.Items.Count < combinadoSeleccionado.Items.FirstOrDefault().Unids)
                    {
                        combinadoSeleccionado.Items.Add(new ElementosCombinado
                        {
                            Idarticulo = eleCom.Idarticulo,
                            Articulo = eleCom.Articulo,
                            PVP = eleCom.PVP,
                            Tax = eleCom.Tax,
                            Saltar = eleCom.Saltar,
                            Unids = eleCom.Unids,
                            Imagen = eleCom.Imagen
                        });
                    }
                }
            }

            // Actualizar los combinados restantes
            RefreshRemainingCombineds(eleCom, combinado);
        }
        /// <summary>
        /// The parameters are not read; every call recomputes the whole state. confirmed is set per
        /// item and the loops stop at the first item that fails, so confirmed ends false if any
        /// item fails.
        /// </summary>
        private async void RefreshRemainingCombineds(ElementosCombinado eleCom = null, Combinado combinado = null)
        {
            if (string.IsNullOrEmpty(article.Combineds))
            {
                return;
            }

            if (selectedCombinedList != null && selectedCombinedList.Count > 0)
            {
                confirmed = true;
                foreach (var comb in rootCombinado.Combinados)
                {
                    foreach (var item in comb.Items)
                    {
                        Combinado combinadoSeleccionado = selectedCombinedList.FirstOrDefault(c => c.Nombre == comb.Nombre);

                        if (combinadoSeleccionado != null)
                        {
                            int elementosSeleccionados = combinadoSeleccionado.Items.Count;

                            // Comparar con los requisitos
                            confirmed = (item.Saltar == 1 && elementosSeleccionados <= item.Unids) ||
                                        (item.Saltar == 0 && elementosSeleccionados == item.Unids);
                        }
                        else
                        {
                            // A group with nothing chosen passes only if its items are skippable.
                            confirmed = item.Saltar != 0;
                        }

                        if (!confirmed)
                        {
                            break;
                        }
                    }
                    if (!confirmed)
                    {
                        break; // Salir del bucle foreach externo
                    }
                }
            }
            else
            {
                // With nothing chosen at all, the article is confirmed only if every item in every
                // group is skippable.
                confirmed = rootCombinado.Combinados
                 .SelectMany(comb => comb.Items)
                 .All(item => item.Saltar != 0);
            }

            await UpdateUIBasedOnSelection();
            this.StateHasChanged();
        }
        /// <summary>
        /// Clears all highlights first, then marks each chosen option, so options that were
        /// deselected lose their highlight.
        /// </summary>
        private async Task UpdateUIBasedOnSelection()
        {
            // Desmarcar todos los combinados en la UI
            await jsRuntime.InvokeVoidAsync("UncheckAllCombos");

            if (selectedCombinedList != null && selectedCombinedList.Count > 0)
            {
                // Marcar los elementos seleccionados
                foreach (var combinado in selectedCombinedList)
                {
                    foreach (var item in combinado.Items)
                    {
                        await jsRuntime.InvokeVoidAsync("ChangeTheCombos", $"comboDiv-{item.Idarticulo}", true);
                    }
                }
            }

            AreElementsInCombinado();
        }
        public async void AreElementsInCombinado()
        {
            // Empties every element whose id starts with "combSquare-" before icons are placed
            // again, so a group whose choices were all removed loses its icon.
            await jsRuntime.InvokeVoidAsync("eval", $@"document.querySelectorAll('[id^=""combSquare-""]').forEach(element => {{ element.innerHTML = '';}});");
            
            if(selectedCombinedList != null)
            {
                foreach (Combinado x in selectedCombinedList)
                {
                    if (x.Items != null && x.Items.Count > 0)
                    {
                        // Element ids are built from the group name, so one icon appears for each
                        // group that has at least one chosen item.
                        await jsRuntime.InvokeVoidAsync("PutIconInComboSquare", "combSquare-" + x.Nombre);
                    }
                }
            }            
        }
        /// <summary>
        /// Walks groups, families and articles in order and returns "Group - Family" for the first
        /// article with the same Id; it returns an empty string when the menu is not loaded or the
        /// article is not in it.
        /// </summary>
        private string FindGroupAndFamilyNames()
        {
            if(root != null)
            {
                foreach (Group group in root.Groups)
                {
                    foreach (Family family in group.Families)
                    {
                        foreach (Article art in family.Articles)
                        {
                            if (art.Id == article.Id)
                            {
                                return $"{group.Name} - {family.Name}";
                            }
                        }
                    }
                }
            }           

            return string.Empty;
        }
        private void ChangeCombinedGroup(Combinado c)
        {
            currentCombinado = c;
            this.StateHasChanged();
        }
        private async void PreviousCombinado()
        {
            if (currentCombinado != null)
            {
                // IndexOf finds the group by reference, so currentCombinado must be one of the
                // objects in rootCombinado.Combinados, as set in OnInitialized or by these
                // buttons.
                int currentIndex = rootCombinado.Combinados.IndexOf(currentCombinado);
                if (currentIndex > 0)
                {
                    // Going back is blocked just like going forward when the current required
                    // group is incomplete.
                    if (await VerificarCombinado())
                    {
                        currentCombinado = rootCombinado.Combinados[currentIndex - 1];
                        this.StateHasChanged();
                    }
                }
            }
        }
        private async void NextCombinado()
        {
            if (currentCombinado != null)
            {
                int currentIndex = rootCombinado.Combinados.IndexOf(currentCombinado);
                // At the last group nothing happens and no check runs.
                if (currentIndex < rootCombinado.Combinados.Count - 1)
                {
                    if (await VerificarCombinado())
                    {
                        currentCombinado = rootCombinado.Combinados[currentIndex + 1];
                        this.StateHasChanged();
                    }
                }
            }
        }
        /// <summary>
        /// Checks only the current group, taking its rule from the first item. Skippable groups
        /// always pass; a required group needs exactly Unids choices, so with Unids 2 and one
        /// chosen it alerts with both counts and returns false.
        /// </summary>
        private async Task<bool> VerificarCombinado()
        {
            if (currentCombinado != null && currentCombinado.Items != null)
            {
                // Verificar si el Combinado es de tipo con selección obligatoria
                if (currentCombinado.Items.FirstOrDefault()?.Saltar == 0)  // Saltar == 0 indica que es un combinado con selección obligatoria
                {
                    // Obtener el combinado seleccionado que coincide con el nombre
                    var combinadoSeleccionado = selectedCombinedList?.FirstOrDefault(c => c.Nombre == currentCombinado.Nombre);

                    if (combinadoSeleccionado != null)
                    {
                        // Comparar el número de elementos seleccionados con el requerido
                        int elementosSeleccionados = combinadoSeleccionado.Items.Count;
                        // Convert.ToInt32 turns Unids into an int, and a missing first item gives
                        // 0 required.
                        int elementosRequeridos = Convert.ToInt32(currentCombinado.Items.FirstOrDefault()?.Unids ?? 0);

                        if (elementosSeleccionados != elementosRequeridos)
                        {
                            // Mostrar un mensaje de error si no coinciden
                            await jsRuntime.InvokeVoidAsync("alert", $"El número de elementos seleccionados ({elementosSeleccionados}) no coincide con el número requerido ({elementosRequeridos}).");
                            return false;
                        }
                    }
                    else
                    {
                        // Mostrar un mensaje de error si el combinado con selección obligatoria no tiene ningún elemento seleccionado
                        await jsRuntime.InvokeVoidAsync("alert", $"El número de elementos seleccionados (0) no coincide con el número requerido ({currentCombinado.Items.FirstOrDefault()?.Unids}).");
                        return false;
                    }
                }
            }

            return true;
        }
        private async void CloseArticlePopUp()
        {
            await CloseComponent();
        }
        private async Task CloseComponent()
        {
            // The parent decides what closing means; this component only raises the callback.
            await OnClose.InvokeAsync();
        }
        #endregion
    }
}
