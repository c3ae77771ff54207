/*
 * Shows the shopping cart stored in browser local storage, lets the diner change quantities or
 * edit article options, and takes the order through online payment and then to the point-of-sale
 * backend. Rendering is hand-built in BuildRenderTree, and its buttons call the handler methods,
 * which change the in-memory cart, save it back under "cartList" and re-render. Confirming opens a
 * table-number popup; UploadOrder saves the table and ticket data to local storage, asks the
 * payment endpoint for a transaction and leaves the page for the payment URL. The payment page
 * sends the browser back to this same URI with a query, and OnInitialized matches it against the
 * stored requestID to call MakeOrderToTpv. MakeOrderToTpv reads the stored data back, builds the
 * invoice with itemsForOrder and ChargesForOrder, and posts it.
 */
using TordeLix.Models.Cart;
using TordeLix.Models.PayTef;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Settings;
using TordeLix.Resources;
using TordeLix.Shared;
using TordeLix.Utils;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static TordeLix.Utils.Utilities;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Net.Http;
using System.Net;

namespace TordeLix.Pages.Premium
{
    /// <summary>
    /// Reached at "/cartpremium", both on first visit and as the redirect target after payment, so
    /// the same component handles both cases.
    /// </summary>
    [Route("/cartpremium")]
    public class CartPremium : ComponentBase
    {
        [Inject] IJSRuntime jsRuntime { get; set; }
        [Inject] NavigationManager navigationManager { get; set; }
        [Inject] ISyncLocalStorageService localStorage { get; set; }
        [Inject] IStringLocalizer<IconsResource> Localizer { get; set; }
        /// <summary>
        /// The cart that the page works on, loaded from the "cartList" key in OnInitialized and
        /// written back after every quantity change.
        /// </summary>
        Cart cart = new();
        /// <summary>
        /// Payment request identifier read from local storage when the page opens with a query
        /// string; UploadOrder writes its own local copy to storage and does not set this property.
        /// </summary>
        public string requestID { get; set; }
        /// <summary>
        /// When true, BuildRenderTree draws the full-screen table-number and ticket-data modal
        /// above the cart.
        /// </summary>
        bool AskTableNumber = false;
        /// <summary>
        /// Nullable so an empty input can be told apart from a number; UploadOrder does nothing
        /// while it is null.
        /// </summary>
        int? table { get; set; } 
        /// <summary>
        /// Optional ticket data bound to the modal inputs; UploadOrder saves them together as one
        /// text only if at least one is non-empty.
        /// </summary>
        string clientName { get; set; }
        string nif { get; set; }
        string cp { get; set; }
        string pob { get; set; }
        string dir { get; set; }
        /// <summary>
        /// Saved to storage by UploadOrder only when non-empty; no input in this render tree writes
        /// it.
        /// </summary>
        string email { get; set; }
        /// <summary>
        /// Store settings loaded under "setting-" plus the stored store uri, used for translation
        /// options, payment credentials and the store identifier.
        /// </summary>
        SettingsModel setting = new();
        /// <summary>
        /// Set while the order is being sent to the backend; it disables the cart buttons, changes
        /// the confirm button text and blocks ReturnToMenu.
        /// </summary>
        bool IsLoading = false;
        /// <summary>
        /// Null hides the order-status toast; MakeOrderToTpv sets false on any failure so the toast
        /// shows an error.
        /// </summary>
        bool? orderResult = null;
        /// <summary>
        /// Cart entry being edited; when set, an ArticlePremium dialog is drawn for it, and
        /// HideItem clears it.
        /// </summary>
        CartItem selectedCartItem { get; set; }
        /// <summary>
        /// Endpoint that UploadOrder sends the payment start request to.
        /// </summary>
        internal static string payTefUrl = "https://api.paytef.es/online/startTransactionForm";

        /// <summary>
        /// Builds the page by hand with fixed sequence numbers: the optional table modal, a header
        /// with the back button, a list of cart items with their extras and controls, the confirm
        /// button, and optional article-editor and toast components.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The modal is drawn before the main layout so it only exists while AskTableNumber is
            // true.
            if (AskTableNumber)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal");
                builder.AddAttribute(2, "tabindex", "-1");
                builder.AddAttribute(3, "aria-hidden", "true");
                builder.AddAttribute(4, "style", "display: block;");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "modal-dialog modal-dialog-centered modal-fullscreen");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "modal-content");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "modal-header d-block");
                builder.AddAttribute(11, "style", "margin-top: 24px;");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "row");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "col d-flex justify-content-center align-items-center");
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "btn btn-success d-flex align-items-center justify-content-center gap-1");
                builder.AddAttribute(18, "type", "button");
                // Pressing this button starts payment; if the table number is empty, UploadOrder
                // returns and the modal stays open.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadOrder));
                builder.AddContent(20, "Pagar ahora ");
                builder.AddContent(21, (MarkupString)Localizer["cloud-check"].ToString());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n\r\n                ");

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "modal-body");
                builder.AddMarkupContent(25, "<p class=\"m-0 my-1 fw-bold\">Escriba su número de mesa (Obligatorio)</p>\r\n                    ");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "form-outline form-white was-validated");
                builder.OpenElement(28, "input");
                builder.AddAttribute(29, "type", "number");
                builder.AddAttribute(30, "class", "form-control my-1");
                builder.AddAttribute(31, "placeholder", "Escriba su número de mesa.");
                builder.AddAttribute(32, "required");
                // The table number is formatted and parsed with the invariant culture, and an
                // empty box binds back to null.
                builder.AddAttribute(33, "value", BindConverter.FormatValue(table, CultureInfo.InvariantCulture));
                builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) => table = value, table, CultureInfo.InvariantCulture));
                // Tells the renderer the onchange binder updates "value", so the input keeps in
                // step with the bound field.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n                        ");
                builder.AddMarkupContent(36, "<div class=\"invalid-feedback\">\r\n                            Por favor, introduzca su número de mesa. Ej: 1\r\n                        </div>");
                builder.CloseElement();
                builder.AddMarkupContent(37, "\r\n\r\n\r\n                    ");
                builder.AddMarkupContent(38, "<p class=\"m-0 my-1 fw-bold\">Personalización del ticket (Opcional)</p>\r\n                    ");

                builder.OpenElement(39, "input");
                builder.AddAttribute(40, "type", "text");
                builder.AddAttribute(41, "class", "form-control my-1");
                builder.AddAttribute(42, "placeholder", "Nombre/Razón Social");
                // These inputs carry "required" for the browser's styling only; UploadOrder
                // accepts them all empty and then skips saving ticket data.
                builder.AddAttribute(43, "required");
                builder.AddAttribute(44, "value", BindConverter.FormatValue(clientName));
                builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => clientName = value, clientName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n                    ");

                builder.OpenElement(47, "input");
                builder.AddAttribute(48, "type", "text");
                builder.AddAttribute(49, "class", "form-control my-1");
                builder.AddAttribute(50, "placeholder", "NIF/CIF");
                builder.AddAttribute(51, "required");
                builder.AddAttribute(52, "value", BindConverter.FormatValue(nif));
                builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => nif = value, nif));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(54, "\r\n                    ");

                builder.OpenElement(55, "input");
                builder.AddAttribute(56, "type", "text");
                builder.AddAttribute(57, "class", "form-control my-1");
                builder.AddAttribute(58, "placeholder", "Código Postal");
                builder.AddAttribute(59, "required");
                builder.AddAttribute(60, "value", BindConverter.FormatValue(cp));
                builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => cp = value, cp));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(62, "\r\n                    ");

                builder.OpenElement(63, "input");
                builder.AddAttribute(64, "type", "text");
                builder.AddAttribute(65, "class", "form-control my-1");
                builder.AddAttribute(66, "placeholder", "Población");
                builder.AddAttribute(67, "required");
                builder.AddAttribute(68, "value", BindConverter.FormatValue(pob));
                builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => pob = value, pob));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(70, "\r\n                    ");

                builder.OpenElement(71, "input");
                builder.AddAttribute(72, "type", "text");
                builder.AddAttribute(73, "class", "form-control my-1");
                builder.AddAttribute(74, "placeholder", "Dirección");
                builder.AddAttribute(75, "required");
                builder.AddAttribute(76, "value", BindConverter.FormatValue(dir));
                builder.AddAttribute(77, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => dir = value, dir));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "d-flex flex-column");
            builder.AddAttribute(80, "style", "height: 100%; width: 100%;");

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "d-flex justify-content-start align-items-center p-1");
            builder.AddAttribute(83, "style", "flex: 0 0 auto; width: 100%;");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "d-flex justify-content-center align-items-center gap-1 p-1");
            builder.AddAttribute(86, "style", "background-color: white; border-radius: 25px; opacity: 0.7; border: 1px solid #ccc;");
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReturnToMenu));
            // Icons come from the localizer as SVG markup; the 16 by 16 size attributes are
            // swapped for a larger size by plain string replacement, which only works if the
            // markup holds that exact text.
            builder.AddContent(88, (MarkupString)Localizer["arrow-left"].ToString().Replace("width=\"16\" height=\"16\"", "width=\"20\" height=\"20\""));
            builder.AddMarkupContent(89, "\r\n            ");
            builder.AddMarkupContent(90, "<p class=\"m-0\">Menú</p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(91, "\r\n    ");

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "style", "flex: 1; width: 100%; overflow-x: hidden !important;");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "row");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "col d-flex justify-content-center align-items-center");
            builder.OpenElement(98, "p");
            builder.AddAttribute(99, "class", "m-0 fw-bold text-center bg-white");
            builder.AddMarkupContent(100, "\r\n                    Productos de su pedido. Total: ");
            // The order total comes from the Cart model and is shown with two decimals.
            builder.AddContent(101, cart.Total.ToString("F2"));
            builder.AddMarkupContent(102, " €\r\n                ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // One card per cart entry; the loop reads cart.cartItems directly, so the order shown
            // follows the list order, which addElement and substractElement change by moving the
            // touched item to the end.
            foreach (var item in cart.cartItems)
            {
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "border border-dark bg-white m-2 p-2");

                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "row my-1");
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "col d-flex justify-content-start align-items-center");
                builder.OpenElement(109, "p");
                // Adds the "notranslate" class to article names only when the settings Options
                // text contains that exact substring; any other spelling of the option leaves
                // names translatable.
                builder.AddAttribute(110, "class", "m-0 fw-bold text-start " + (setting != null
                    ? (!string.IsNullOrEmpty(setting.Options) && setting.Options.Contains("{'translateArticleName': false}") ? "notranslate" : "")
                    : ""));
                builder.AddContent(111, item.article.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(112, "\r\n                    ");
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "col-auto d-flex justify-content-center align-items-center");
                builder.OpenElement(115, "p");
                builder.AddAttribute(116, "class", "m-0 fw-bold px-2 notranslate");
                builder.AddAttribute(117, "style", "background-image: url('/img/MyQrMenu/BackPrice.svg'); background-repeat: no-repeat; background-size: cover");
                // Line price is quantity times sale price plus, for each chosen extra, its price
                // times the same quantity, rounded to two decimals. Commas are replaced by dots
                // before invariant parsing. Example: quantity 2, sale price "3,50" and one extra
                // at "0,75" gives 2 × 3.50 + 0.75 × 2 = 8.50.
                builder.AddContent(118, Math.Round(
                    item.article.Quantity * Convert.ToDouble(item.article.Sale_price.Replace(",", "."), CultureInfo.InvariantCulture)
                    + item.selectedCombined.Sum(combined => combined.Items.Sum(elemento => Convert.ToDouble(elemento.PVP.Replace(",", "."), CultureInfo.InvariantCulture) * item.article.Quantity)),
                    2).ToString("F2"));
                builder.AddMarkupContent(119, "€\r\n                        ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Each selected extra is listed under the article with its price shown as stored,
                // not multiplied by quantity.
                if (item.selectedCombined != null && item.selectedCombined.Count > 0)
                {
                    foreach (var combined in item.selectedCombined)
                    {
                        foreach (var element in combined.Items)
                        {
                            builder.OpenElement(120, "div");
                            builder.AddAttribute(121, "class", "row my-1");
                            builder.OpenElement(122, "div");
                            builder.AddAttribute(123, "class", "col d-flex justify-content-start align-items-center");
                            builder.OpenElement(124, "p");
                            builder.AddAttribute(125, "class", "m-0 small");
                            builder.AddContent(126, "+ ");
                            builder.AddContent(127, element.Articulo);
                            builder.AddContent(128, " (");
                            builder.OpenElement(129, "span");
                            builder.AddAttribute(130, "class", "notranslate");
                            builder.AddContent(131, element.PVP);
                            builder.AddMarkupContent(132, " €");
                            builder.CloseElement();
                            builder.AddContent(133, ")");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                }

                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "row my-1");
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "col d-flex justify-content-center align-items-center");
                builder.OpenElement(138, "a");
                builder.AddAttribute(139, "class", "m-0 text-dark notranslate");
                // At quantity 1 this button shows a trash icon, because substractElement then
                // takes the entry out of the cart.
                builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => substractElement(item)));
                builder.AddAttribute(141, "disabled", IsLoading);
                builder.AddContent(142, item.article.Quantity > 1
                    ? (MarkupString)Localizer["dash-circle-fill"].ToString().Replace("width=\"16\" height=\"16\"", "width=\"28\" height=\"28\"")
                    : (MarkupString)Localizer["trash"].ToString().Replace("width=\"16\" height=\"16\"", "width=\"28\" height=\"28\""));
                builder.CloseElement();
                builder.CloseElement();

                // Entries with extras are changed through the article editor instead of plus and
                // minus, so their quantity is not shown here.
                if (item.selectedCombined != null && item.selectedCombined.Any())
                {
                    builder.OpenElement(143, "div");
                    builder.AddAttribute(144, "class", "col d-flex justify-content-center align-items-center");
                    builder.OpenElement(145, "button");
                    builder.AddAttribute(146, "class", "btn btn-primary");
                    builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModifyArticle(item)));
                    builder.AddAttribute(148, "disabled", IsLoading);
                    builder.AddContent(149, "Modificar");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // Entries without extras show their quantity and a plus button.
                    builder.OpenElement(150, "div");
                    builder.AddAttribute(151, "class", "col d-flex justify-content-center align-items-center");
                    builder.OpenElement(152, "p");
                    builder.AddAttribute(153, "class", "m-0 notranslate");
                    builder.AddContent(154, item.article.Quantity);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(155, "\r\n                        ");
                    builder.OpenElement(156, "div");
                    builder.AddAttribute(157, "class", "col d-flex justify-content-center align-items-center");
                    builder.OpenElement(158, "a");
                    builder.AddAttribute(159, "class", "m-0 text-dark notranslate");
                    builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => addElement(item)));
                    builder.AddAttribute(161, "disabled", IsLoading);
                    builder.AddContent(162, (MarkupString)Localizer["plus-circle-fill"].ToString().Replace("width=\"16\" height=\"16\"", "width=\"28\" height=\"28\""));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(163, "\r\n    ");

            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "d-flex justify-content-center align-items-center p-1");
            builder.AddAttribute(166, "style", "flex: 0 0 auto; width: 100%;");
            builder.OpenElement(167, "button");
            builder.AddAttribute(168, "class", "btn btn-success d-flex justify-content-center align-items-center gap-1");
            builder.AddAttribute(169, "type", "button");
            // Confirming does not send anything yet; it only opens the table-number modal.
            builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTablePopUp));
            builder.AddAttribute(171, "disabled", IsLoading);
            if (IsLoading)
            {
                builder.AddMarkupContent(172, "Enviando pedido... <span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
            }
            else
            {
                builder.AddMarkupContent(173, "Confirmar pedido <i class=\"bi bi-check-circle\"></i>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The editor gets the cart entry itself and its extras list, so changes it makes act
            // on the same objects the cart holds; OnClose runs HideItem.
            if (selectedCartItem != null)
            {
                builder.OpenComponent<ArticlePremium>(174);
                builder.AddComponentParameter(175, "article", selectedCartItem.article);
                builder.AddComponentParameter(176, "isFromCart", true);
                builder.AddComponentParameter(177, "OnClose", EventCallback.Factory.Create(this, HideItem));
                builder.AddComponentParameter(178, "selectedCombinedList", selectedCartItem.selectedCombined);
                builder.AddComponentParameter(179, "cartItemSelected", selectedCartItem);
                builder.CloseComponent();
            }

            // Shown only after a failed order attempt; closing it calls CloseOrderStatusToast.
            if (orderResult.HasValue)
            {
                builder.OpenComponent<OrderStatusToast>(180);
                builder.AddComponentParameter(181, "Result", orderResult);
                builder.AddComponentParameter(182, "OnClose", EventCallback.Factory.Create(this, CloseOrderStatusToast));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Loads the cart and settings from local storage, and finishes a paid order when the page
        /// URL carries the stored payment request id.
        /// </summary>
        protected override void OnInitialized()
        {
            // A missing cart key gives an empty cart, so the page renders with no items instead of
            // failing.
            cart = localStorage.GetItem<Cart>("cartList") ?? new();
            string uriTienda = localStorage.GetItemAsString("uri");
            setting = localStorage.GetItem<SettingsModel>("setting-" + uriTienda);

            // A query string means the browser may be coming back from the payment page, whose
            // redirect URL was set to this page in UploadOrder.
            if (navigationManager.Uri.Contains("?"))
            {
                var uri = new Uri(navigationManager.Uri);
                requestID = localStorage.GetItemAsString("requestID");
                // The check is a substring match of the stored id anywhere in the query; if no id
                // is stored the order is not sent.
                if (requestID != null && uri.Query.Contains(requestID))
                {
                    // Called without awaiting, because the method is async void; the first render
                    // can happen while the order is still being sent.
                    MakeOrderToTpv();
                }
            }

        }

        /// <summary>
        /// Raises the quantity by one, moves the entry to the end of the list, saves the cart and
        /// updates the quantity shown through a JavaScript function.
        /// </summary>
        private async void addElement(CartItem item)
        {
            // Removing and adding again puts the entry at the end of cart.cartItems, which changes
            // where it is drawn.
            cart.cartItems.Remove(item);
            item.article.Quantity += 1;
            cart.cartItems.Add(item);
            Utilities.SeeWhatsInCart(cart);
            localStorage.SetItem("cartList", cart);
            // Passes the new quantity and the element id "Quantity-" plus the article id to the
            // page's SetQuantity function.
            await jsRuntime.InvokeVoidAsync("SetQuantity", item.article.Quantity, $"Quantity-{item.article.Id}");
        }

        /// <summary>
        /// Lowers the quantity by one and drops the entry once it reaches zero; when the cart
        /// becomes empty the user is sent back to the menu.
        /// </summary>
        private async void substractElement(CartItem item)
        {
            cart.cartItems.Remove(item);
            item.article.Quantity -= 1;
            cart.cartItems.Add(item);
            // Example: quantity 1 becomes 0, so the entry just added back is removed again before
            // the cart is saved.
            if (item.article.Quantity <= 0)
            {
                cart.cartItems.Remove(item);
            }

            Utilities.SeeWhatsInCart(cart);
            localStorage.SetItem("cartList", cart);
            await jsRuntime.InvokeVoidAsync("SetQuantity", item.article.Quantity, $"Quantity-{item.article.Id}");

            // The empty cart is saved to storage before the redirect, so the menu sees no items.
            if (cart.cartItems.Count < 1)
            {
                navigationManager.NavigateTo("/menupremium");
            }
        }

        /// <summary>
        /// Only opens the modal; payment starts from the modal's own button.
        /// </summary>
        private void ShowTablePopUp()
        {
            AskTableNumber = true;
            StateHasChanged();
        }

        /// <summary>
        /// Opens the article editor for this entry on the next render.
        /// </summary>
        private void ModifyArticle(CartItem item)
        {
            selectedCartItem = item;
            StateHasChanged();
        }

        /// <summary>
        /// Closes the editor and re-renders so changes made by the editor to the shared entry show
        /// up in the list.
        /// </summary>
        private void HideItem()
        {
            selectedCartItem = null;
            Utilities.SeeWhatsInCart(cart);
            StateHasChanged();
        }

        /// <summary>
        /// Saves the table and ticket data, builds the payment request and sends the browser to the
        /// payment page. Everything MakeOrderToTpv needs later is put in local storage because this
        /// page is left and loaded again after payment.
        /// </summary>
        private async void UploadOrder()
        {
            // No table number means nothing is saved or sent and the modal stays open.
            if (table == null)
            {
                return;
            }

            // MakeOrderToTpv reads the table back from this key after the payment redirect.
            localStorage.SetItem("table", table);

            if (!string.IsNullOrEmpty(email))
            {
                localStorage.SetItemAsString("email", email);
            }

            // The ticket text is saved if any one of the five fields has a value; each field is
            // followed by CRLF, so empty ones leave blank lines in their position.
            if (!(string.IsNullOrEmpty(clientName) && string.IsNullOrEmpty(nif) && string.IsNullOrEmpty(cp) && string.IsNullOrEmpty(pob)  && string.IsNullOrEmpty(dir)))
            {
                localStorage.SetItemAsString("personalizedTicket", $"{clientName}\r\n{nif}\r\n{cp}\r\n{pob}\r\n{dir}\r\n");
            }

            // The modal is closed before the request is sent, so the cart view shows while
            // waiting.
            AskTableNumber = false;
            StateHasChanged();

            Authentication authentication = new();

            // BankInfo is a JSON object whose username, password and tcod properties give the
            // store's payment credentials; without it, fixed test values are used and the
            // transaction is marked as testing.
            if (!string.IsNullOrEmpty(setting.BankInfo))
            {
                JObject bankInfo = JObject.Parse(setting.BankInfo);
                authentication = new Authentication()
                {
                    username = (string)bankInfo["username"],
                    password = (string)bankInfo["password"],
                    tcod = (string)bankInfo["tcod"]
                };
            } else
            {
                authentication = new Authentication()
                {
                    username = "PAYTEF_TEST_USERNAME",
                    password = "PAYTEF_TEST_PASSWORD",
                    tcod = "PAYTEF_TEST_TCOD"
                };
            }

            Transaction transaction = new Transaction()
            {
                opType = "sale",
                isTesting = string.IsNullOrEmpty(setting.BankInfo),
                transactionReference = "Operación de negocio " + setting.Uuid,
                shownConcept = $"Pedido en mesa {table}",
                transactionAmount = (int)Math.Round(cart.Total * 100),
                language = "ES",
                expirationSeconds = 600
            };
            Merchant merchant = new Merchant()
            {
                merchantResultRedirectURL = navigationManager.Uri
            };

            Parameters parameters = new Parameters()
            {
                transaction = transaction,
                merchant = merchant
            };

            PayTefRoot payTefRoot = new PayTefRoot() 
            { 
                authentication = authentication, 
                parameters = parameters 
            };

            try
            {
                // The request is sent through a helper; a status other than OK shows an alert and
                // leaves the cart as it was.
                HttpResponseMessage response = await Utilities.MakeRequestAsyncPayTeff(payTefUrl, payTefRoot);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responsePayment = await response.Content.ReadAsStringAsync();

                    JObject jObject = JObject.Parse(responsePayment);

                    // This local variable hides the requestID property; only local storage
                    // receives the value.
                    string requestID = (string)jObject["requestID"];

                    string URL = (string)jObject["transactionURL"];

                    // Stored before leaving the page so OnInitialized can match it when the
                    // browser comes back.
                    localStorage.SetItemAsString("requestID", requestID);

                    // Leaves the application for the payment form returned by the gateway.
                    navigationManager.NavigateTo(URL);

                } else
                {
                    await jsRuntime.InvokeVoidAsync("alert", "Error al conectar con el servidor de pagos.");
                }

            } catch (Exception ex)
            {
                // Any error in the request or in reading the response is written to the console
                // and shown to the user as the same alert as a bad status.
                Console.WriteLine(ex.Message);
                await jsRuntime.InvokeVoidAsync("alert", "Error al conectar con el servidor de pagos.");
            }

        }

        /// <summary>
        /// Sends the paid order to the backend after the payment redirect. It reads settings,
        /// table, email and ticket text from local storage, posts the invoice, and on success saves
        /// the invoice id and order number, asks for printing, notifies order refresh, clears the
        /// cart and opens the ticket page. Every failure ends with orderResult false.
        /// </summary>
        private async void MakeOrderToTpv()
        {
            string uriTienda = localStorage.GetItemAsString("uri");
            // Settings are read again from storage here instead of using the setting field.
            var settings = localStorage.GetItem<SettingsModel>("setting-" + uriTienda);

            // Disables the buttons and shows the sending spinner during the request.
            IsLoading = true;
            StateHasChanged();

            var order = new
            {
                Restaurant = settings.TimeZone,
                UUID = settings.Uuid,
                TicketName = string.IsNullOrEmpty(localStorage.GetItemAsString("personalizedTicket")) ? "" : localStorage.GetItemAsString("personalizedTicket"),
                Email = string.IsNullOrEmpty(localStorage.GetItemAsString("email")) ? "" : localStorage.GetItemAsString("email"),
                Orders = new
                {
                    idpersonal = 1,
                    idtable = localStorage.GetItem<int?>("table"),
                    idestado = 2,
                    idterminal = settings.IdTerminal,
                    itemsFactura = itemsForOrder(settings),
                    linesCobro = ChargesForOrder(settings),
                    fecha = DateTime.UtcNow.AddHours(Convert.ToDouble(settings.TimeZone)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                }
            };

            try
            {
                HttpResponseMessage response = await Utilities.MakeRequestAsync("Billing/CreateOrUpdateGeneral", HttpMethod.Post, order);

                // A null response, a status other than OK and an exception all lead to the same
                // handling: clear the stored result keys and show the failure toast.
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string responsePayment = await response.Content.ReadAsStringAsync();
                        JObject content = JObject.Parse(responsePayment);

                        // The invoice id from the response is needed to save it and to build the
                        // print command.
                        int idInvoice = (int)content["id"];

                        localStorage.SetItem("idFactura", idInvoice);
                        
                        localStorage.SetItem("OrderResult", true);

                        // Order number is the last four characters of "numero", left-padded first
                        // so short numbers work: "12" gives "  12" then "12" after Trim, and
                        // "123456" gives "3456".
                        localStorage.SetItem("OrderNumber", Convert.ToString(content["numero"]).PadLeft(4)[^4..].Trim());

                        // Sends the terminal a "printall" command that names the new invoice.
                        await SendMsg(new { TerminalId = settings.IdTerminal, UUID = settings.Uuid, Message = $"function#printall#{idInvoice}" });

                        // Tells listeners of this store to refresh orders; the response replaces
                        // the earlier one and is not checked.
                        response = await Utilities.MakeRequestAsync($"Misc/sendNotification?objSend={"{\"MethodName\":\"RefreshOrders\",\"uuid\":\"" + settings.Uuid + "\"}"}", HttpMethod.Post);

                        // The cart and request id are removed only on success, so a later load of
                        // the same return URL would not send the order again.
                        cart.cartItems.Clear();
                        localStorage.RemoveItem("cartList");
                        localStorage.RemoveItem("requestID");

                        IsLoading = false;
                        StateHasChanged();

                        // The ticket page is opened after the stored result keys are written, so
                        // it can read them.
                        navigationManager.NavigateTo("/ticketpremium");

                    }
                    else
                    {
                        IsLoading = false;
                        // On failure, cartList and requestID stay in storage, so the cart is kept
                        // and loading the same return URL again would send the order again.
                        localStorage.RemoveItems(new[] { "OrderResult", "OrderNumber" });
                        orderResult = false;
                        StateHasChanged();
                    }

                }
                else
                {
                    IsLoading = false;
                    localStorage.RemoveItems(new[] { "OrderResult", "OrderNumber" });
                    orderResult = false;
                    StateHasChanged();
                }
            }
            catch (Exception)
            {
                IsLoading = false;
                localStorage.RemoveItems(new[] { "OrderResult", "OrderNumber" });
                orderResult = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Builds the invoice lines: one entry per cart item with its quantity, net unit price, tax
        /// rate and date, and each selected extra as a nested modification.
        /// </summary>
        private object itemsForOrder(SettingsModel settings)
        {
            var returnItems = new List<object>();

            // These two values are reassigned for every extra and every article, so no value
            // carries over between items.
            double? priceWithTax = null;
            double? taxDouble = null;

            foreach (var item in cart.cartItems)
            {
                var modifications = new List<object>();

                foreach (var potentialModifications in item.selectedCombined)
                {
                    foreach (var modification in potentialModifications.Items)
                    {

                        // Prices and taxes are parsed with the invariant culture; a null price or
                        // tax stays null in the line.
                        priceWithTax = modification.PVP != null ? Convert.ToDouble(modification.PVP, CultureInfo.InvariantCulture) : null;
                        taxDouble = modification.Tax != null ? Convert.ToDouble(modification.Tax, CultureInfo.InvariantCulture) : null;

                        // Turns a tax-included price into a net price: a price of 12.10 with tax
                        // 21 gives 12.10 / 1.21 = 10.00. With no tax rate the price is sent as is.
                        if (taxDouble != null)
                        {
                            priceWithTax = priceWithTax / (1 + taxDouble / 100);
                        }

                        // Each extra is sent with quantity 1, whatever the article's quantity is.
                        modifications.Add(new
                        {
                            idarticulo = modification.Idarticulo,
                            article = new
                            {
                                id = modification.Idarticulo,
                                name = modification.Articulo,
                                comanda = modification.Articulo
                            },
                            cantidad = 1,
                            unit_price_without_tax = priceWithTax,
                            tax = taxDouble,
                            fecha = DateTime.UtcNow.AddHours(Convert.ToDouble(settings.TimeZone)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        });

                    }
                }

                // The article's own price is made net the same way as its extras.
                priceWithTax = item.article.Sale_price != null ? Convert.ToDouble(item.article.Sale_price, CultureInfo.InvariantCulture) : null;
                taxDouble = item.article.Tax != null ? Convert.ToDouble(item.article.Tax, CultureInfo.InvariantCulture) : null;

                if (taxDouble != null)
                {
                    priceWithTax = priceWithTax / (1 + taxDouble / 100);
                }

                returnItems.Add(new
                {
                    idarticulo = item.article.Id,
                    article = new
                    {
                        id = item.article.Id,
                        name = item.article.Name,
                        comanda = item.article.Name
                    },
                    cantidad = item.article.Quantity,
                    unit_price_without_tax = priceWithTax,
                    tax = taxDouble,
                    fecha = DateTime.UtcNow.AddHours(Convert.ToDouble(settings.TimeZone)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    modifications = modifications
                });
            }

            return returnItems;
        }

        /// <summary>
        /// Builds the payment part of the invoice: a single charge for the whole cart total with
        /// fixed status, payment-method and currency codes, dated with the store's local time.
        /// </summary>
        private object ChargesForOrder(SettingsModel settings)
        {
            var returnItems = new List<object>();

            returnItems.Add(new
            {
                idterminal = settings.IdTerminal,
                idstatus = 1,
                idformapago = 1,
                total = cart.Total,
                currency = 0,
                fecha = DateTime.UtcNow.AddHours(Convert.ToDouble(settings.TimeZone)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                fechaCobro = DateTime.UtcNow.AddHours(Convert.ToDouble(settings.TimeZone)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            });

            return returnItems;
        }

        /// <summary>
        /// Going back is ignored while an order is being sent, so the request can finish.
        /// </summary>
        private void ReturnToMenu()
        {
            if (IsLoading)
            {
                return;
            }

            navigationManager.NavigateTo("/menupremium");
        }

        /// <summary>
        /// Setting orderResult back to null removes the toast on the next render.
        /// </summary>
        private void CloseOrderStatusToast()
        {
            orderResult = null;
            StateHasChanged();
        }

    }
}
