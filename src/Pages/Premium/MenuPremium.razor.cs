/*
 * Renders a restaurant menu page from settings and a menu tree that are cached in local storage
 * under keys built from the stored "uri" value. OnInitialized reads these cached values along with
 * the invoice id, the cart and any pending order result, and fills in default banner, icon and
 * footer values. When the session flag "LoadInBackground" is set, it also starts
 * BackgroundLoading, which fetches fresh settings and articles through Utilities, writes them back
 * to storage and re-renders. BuildRenderTree builds a waiter modal, a toast, the banner, two chip
 * bars that scroll to groups and families, the article grid, a footer and, for premium settings, a
 * floating cart and assistance button. The article popup and the order status toast are child
 * components, shown only while the article and orderResult fields are set. Scrolling, modals, cart
 * badges and waiter-call feedback are left to page JavaScript functions called by name.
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
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using TordeLix.Models.Waiter;
using TordeLix.Shared;
using System.Reflection;

namespace TordeLix.Pages.Premium
{
    /// <summary>
    /// Routable page whose whole UI comes from BuildRenderTree; its state lives in private fields
    /// that OnInitialized and BackgroundLoading fill from browser storage.
    /// </summary>
    [Route("/menupremium")]
    public class MenuPremium : ComponentBase
    {
        /// <summary>
        /// Calls page script functions by name (MenuIsLoadedPremium, ShowCartItemsInMenu,
        /// HandleScrollPremium, waiterCall), so those functions must exist in the host page.
        /// </summary>
        [Inject]
        private IJSRuntime jsRuntime { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }
        /// <summary>
        /// Read only for the "LoadInBackground" flag, which BackgroundLoading removes once it
        /// starts.
        /// </summary>
        [Inject]
        private ISyncSessionStorageService sessionStorage { get; set; }
        /// <summary>
        /// Synchronous store read during initialization and in the handlers; keys used here are
        /// uri, setting-{uri}, root-{uri}, idFactura, voiceOn, cartList, OrderResult and table.
        /// </summary>
        [Inject]
        private ISyncLocalStorageService localStorage { get; set; }
        [Inject]
        private IStringLocalizer<IconsResource> Localizer { get; set; }

        /// <summary>
        /// Menu tree of groups, families and articles; while it is null, both chip bars and the
        /// menu area render empty.
        /// </summary>
        private Root? root;

        /// <summary>
        /// Running family index. BuildRenderTree resets it to 0 before each of its two family
        /// loops, so the nth family chip and the nth family block share the same number. For
        /// example, groups holding 2 and 3 families give the numbers 1 to 5 in both loops.
        /// </summary>
        private int counterFamilia { get; set; }

        /// <summary>
        /// Message shown in an info box when no menu is available or initialization failed; null
        /// hides the box.
        /// </summary>
        private string? Content { get; set; }

        private SettingsModel? setting { get; set; }

        /// <summary>
        /// Cart label such as "3 artículos:  12.50€" (two spaces after the colon); null or empty
        /// hides the badge. F2 formatting follows the current culture, so the decimal separator may
        /// be a comma.
        /// </summary>
        private string? TotalCart { get; set; }
        private Cart? cartList { get; set; }

        /// <summary>
        /// Loaded from "voiceOn" in local storage, or false when that entry is missing or null.
        /// </summary>
        public bool voiceOn = false;
        /// <summary>
        /// Invoice id from local storage. A value of 0 makes the floating button go straight to the
        /// cart; any other value turns it into a dropdown toggle.
        /// </summary>
        private int? idFactura = 0;

        /// <summary>
        /// Sequence numbers are fixed per code position and the renderer diffs on them, so each
        /// stays a unique constant. Every OpenElement needs a matching CloseElement in the same
        /// order. The outer column opened below is closed just before the child components are
        /// added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Hidden Bootstrap modal opened and closed by the inline
            // openModal/closeModal('waiterModal') scripts; each button sends its fixed message
            // through WaiterCall.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade");
            builder.AddAttribute(2, "id", "waiterModal");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog modal-dialog-centered modal-fullscreen");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");
            builder.AddMarkupContent(9, "<div class=\"modal-header d-block\" style=\"margin-top: 24px;\"><div class=\"row\"><div class=\"col-2 d-flex justify-content-start align-items-center\"><button type=\"button\" class=\"btn-close m-0\" onclick=\"closeModal('waiterModal')\"></button></div>\r\n                    <div class=\"col-8 d-flex justify-content-center align-items-center\"><p class=\"modal-title m-0 fw-bold text-center text-break\">Seleccione una de las siguientes acciones</p></div>\r\n                    <div class=\"col-2\"></div></div></div>\r\n            ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-body d-block");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col d-flex flex-column justify-content-center align-items-center gap-1");

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "btn btn-secondary w-100");
            // The lambda passes a literal message, so each button posts a different request text
            // through the same WaiterCall path.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito un tenedor")));
            builder.AddContent(19, "Necesito un tenedor");
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n                        ");

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "btn btn-secondary w-100");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito una cuchara")));
            builder.AddContent(24, "Necesito una cuchara");
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n                        ");

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "btn btn-secondary w-100");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito un cuchillo")));
            builder.AddContent(29, "Necesito un cuchillo");
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n                        ");

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "btn btn-secondary w-100");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito un vaso")));
            builder.AddContent(34, "Necesito un vaso");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                        ");

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "btn btn-secondary w-100");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito más servilletas")));
            builder.AddMarkupContent(39, "Necesito más servilletas");
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n                        ");

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", "btn btn-secondary w-100");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito la cuenta")));
            builder.AddContent(44, "Necesito la cuenta");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n                        ");

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "class", "btn btn-secondary w-100");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WaiterCall("Necesito un camarero")));
            builder.AddContent(49, "Necesito un camarero");
            builder.CloseElement();

            // These six closes end, in order, the column, row, modal-body, modal-content,
            // modal-dialog and outer modal div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n\r\n\r\n");
            // Static Bootstrap toast that auto-hides after 3000 ms per data-bs-delay; its message
            // paragraph carries the id toastResponseMessage so page script can fill it.
            builder.AddMarkupContent(51, "<div id=\"toastPlacement\" class=\"toast position-absolute top-50 start-50 translate-middle bg-white\" role=\"alert\" aria-live=\"assertive\" aria-atomic=\"true\" data-bs-animation=\"true\" data-bs-autohide=\"true\" data-bs-delay=\"3000\" style=\"z-index: 11\"><div class=\"toast-header\"><img src=\"/favicon.ico\" class=\"rounded\">\r\n        <p class=\"m-0 w-100 fw-bold\">Resultado de la petición</p>\r\n        <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"toast\" aria-label=\"Close\"></button></div>\r\n    <div class=\"toast-body\"><p class=\"m-0\" id=\"toastResponseMessage\"></p></div></div>\r\n\r\n");

            // Full-size flex column holding the banner, both chip bars, the scrollable menu, the
            // footer, the floating button and the Content message.
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "d-flex flex-column");
            builder.AddAttribute(54, "style", "height: 100%; width: 100%;");

            // The banner appears only once settings are loaded; its background is UrlimageBanner,
            // which is never empty after the defaults in OnInitialized or BackgroundLoading.
            if (setting != null)
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "id", "superiorMenu");
                builder.AddAttribute(57, "style", "background-image: url('" + setting.UrlimageBanner + "');");
                // Logo or title overlay is drawn only when the banner equals the default path
                // assigned when UrlimageBanner was empty. A custom banner image is shown on its
                // own.
                if (setting.UrlimageBanner.Equals("/img/banner_atecarta.jpeg"))
                {
                    // A non-empty Logo is shown alone; otherwise the icon (UrlImage, defaulted
                    // when empty) is shown beside TitleText.
                    if (!string.IsNullOrEmpty(setting.Logo))
                    {
                        builder.OpenElement(58, "div");
                        builder.AddAttribute(59, "id", "logoDiv");
                        builder.AddAttribute(60, "class", "d-flex justify-content-center align-items-center");
                        builder.OpenElement(61, "img");
                        builder.AddAttribute(62, "src", setting.Logo);
                        builder.AddAttribute(63, "style", "height: 100%;");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(64, "div");
                        builder.AddAttribute(65, "class", "row g-1 h-100 w-100");
                        builder.OpenElement(66, "div");
                        builder.AddAttribute(67, "class", "col-auto d-flex justify-content-center align-items-center");
                        builder.OpenElement(68, "img");
                        builder.AddAttribute(69, "src", setting.UrlImage);
                        builder.AddAttribute(70, "height", "64");
                        builder.AddAttribute(71, "width", "64");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(72, "\r\n                        ");
                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "col d-flex justify-content-center align-items-center");
                        builder.OpenElement(75, "h1");
                        builder.AddAttribute(76, "class", "m-0 text-center title-of-page text-break notranslate");
                        builder.AddContent(77, setting.TitleText);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "d-flex align-items-center gap-1 p-1 bgColorWhite border border-1 border-secondary");
            builder.AddAttribute(80, "style", "flex: 0 0 auto; width: 100%; overflow-x: auto;");
            // One chip per group. Its onclick is a plain string, so it runs as inline page script,
            // ScrollToElementById, targeting the groupContainer-{Id} div in the menu area.
            if (root != null)
            {
                foreach (Group group in root.Groups)
                {
                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "id", "group-" + group.Id);
                    builder.AddAttribute(83, "familia-id", group.Id);
                    builder.AddAttribute(84, "class", "bgColorWhite w-100 p-1");
                    builder.AddAttribute(85, "style", "border: 1px solid #ccc; border-radius: 50px !important;");
                    builder.AddAttribute(86, "onclick", "ScrollToElementById('groupContainer-" + group.Id + "')");
                    builder.OpenElement(87, "p");
                    builder.AddAttribute(88, "class", "m-0 fw-bold text-capitalize text-black text-nowrap family-name-bar");
                    builder.AddContent(89, group.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n    ");

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "d-flex align-items-center gap-1 p-1 bgColorWhite border border-1 border-secondary");
            builder.AddAttribute(93, "style", "flex: 0 0 auto; width: 100%; overflow-x: auto;");
            if (root != null)
            {
                // Reset before numbering so the chip ids item-1…item-n follow the same walk order
                // over all groups as the menu blocks below.
                counterFamilia = 0;
                foreach (Group group in root.Groups)
                {
                    foreach (Family family in group.Families)
                    {
                        counterFamilia++;
                        builder.OpenElement(94, "div");
                        builder.AddAttribute(95, "id", "item-" + counterFamilia);
                        builder.AddAttribute(96, "familia-id", family.IdFamilia);
                        builder.AddAttribute(97, "class", "bgColorWhite w-100 p-1");
                        builder.AddAttribute(98, "style", "border: 1px solid #ccc; border-radius: 50px !important;");
                        // Targets the startFamilyBox-{n} div produced by the same numbering in the
                        // menu loop.
                        builder.AddAttribute(99, "onclick", "ScrollToElementById('startFamilyBox-" + counterFamilia + "')");
                        builder.OpenElement(100, "p");
                        builder.AddAttribute(101, "class", "m-0 fw-bold text-capitalize text-black text-nowrap family-name-bar");
                        builder.AddContent(102, family.Name);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(103, "\r\n    ");

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "id", "menuDiv");
            builder.AddAttribute(106, "style", "flex: 1; width: 100%; overflow-x: hidden !important;");
            // Each scroll event calls MenuScroll in C#, which forwards to HandleScrollPremium. The
            // EventCallback also makes the component re-render after every scroll event.
            builder.AddAttribute(107, "onscroll", EventCallback.Factory.Create<EventArgs>(this, MenuScroll));
            if (root != null)
            {
                // Reset again so this loop yields the same 1…n numbers as the family bar. Any
                // change in walk order or filtering in only one of the two loops would make chips
                // scroll to the wrong family.
                counterFamilia = 0;
                foreach (Group group in root.Groups)
                {
                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "id", "groupContainer-" + group.Id);
                    foreach (Family family in group.Families)
                    {
                        counterFamilia++;
                        builder.OpenElement(110, "div");
                        // The block's id is the bare family number, and idGrupo ties it to its
                        // group.
                        builder.AddAttribute(111, "id", counterFamilia);
                        builder.AddAttribute(112, "class", "group-div");
                        builder.AddAttribute(113, "idGrupo", group.Id);
                        builder.OpenElement(114, "div");
                        builder.AddAttribute(115, "id", "startFamilyBox-" + counterFamilia);
                        builder.AddAttribute(116, "style", "padding-top: 5px; padding-left: 20px; padding-right: 20px;");
                        builder.OpenElement(117, "div");
                        builder.AddAttribute(118, "class", "d-flex justify-content-start align-items-center");
                        builder.OpenElement(119, "p");
                        builder.AddAttribute(120, "class", "m-0 fw-bold text-capitalize text-black text-break");
                        builder.AddAttribute(121, "style", "font-size: 24px;");
                        builder.AddContent(122, family.Name);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(123, "\r\n                            ");
                        builder.OpenElement(124, "div");
                        builder.AddAttribute(125, "class", "grid-container");
                        foreach (Article menuArticle in family.Articles)
                        {
                            // Image presence sets the columns: col-4 image + col-6 text + col-2
                            // price with an image, or col-10 text + col-2 price without one,
                            // filling 12 grid columns either way.
                            bool hasImage = !string.IsNullOrEmpty(menuArticle.Imagen);
                            builder.OpenElement(126, "div");
                            builder.AddAttribute(127, "class", "p-1 d-flex justify-content-center align-items-center");
                            builder.OpenElement(128, "div");
                            builder.AddAttribute(129, "class", "grid-item shadow-lg row");
                            // The foreach variable is a fresh variable on each pass, so every
                            // card's lambda opens its own article.
                            builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenArticlePopUp(menuArticle)));
                            if (hasImage)
                            {
                                builder.OpenElement(131, "div");
                                builder.AddAttribute(132, "class", "col-4 p-1");
                                builder.OpenElement(133, "img");
                                builder.AddAttribute(134, "id", "Img+" + menuArticle.Id);
                                builder.AddAttribute(135, "src", menuArticle.Imagen);
                                builder.AddAttribute(136, "style", "width: 100%; height: 100%; object-fit: contain; aspect-ratio: 1;");
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            builder.OpenElement(137, "div");
                            builder.AddAttribute(138, "class", (hasImage ? "col-6" : "col-10") + " p-1");

                            // True only when Options contains this exact text, quotes and spacing
                            // included; any other spelling leaves the name translatable. The
                            // notranslate class asks browser translators to skip the element.
                            bool noTranslate = setting != null && !string.IsNullOrEmpty(setting.Options) && setting.Options.Contains("{'translateArticleName': false}");
                            builder.OpenElement(139, "p");
                            builder.AddAttribute(140, "id", "Name+" + menuArticle.Id);
                            builder.AddAttribute(141, "class", "m-0 fw-bold text-start text-break " + (noTranslate ? "notranslate" : ""));
                            builder.AddAttribute(142, "style", "overflow: hidden; text-overflow: ellipsis; display: -webkit-box; -webkit-line-clamp: 2; line-clamp: 2; -webkit-box-orient: vertical; font-size: 14px;");
                            builder.AddContent(143, menuArticle.Name);
                            builder.CloseElement();
                            builder.AddMarkupContent(144, "\r\n                                                ");

                            builder.OpenElement(145, "p");
                            builder.AddAttribute(146, "id", "Description+" + menuArticle.Id);
                            builder.AddAttribute(147, "class", "m-0 text-start text-break");
                            builder.AddAttribute(148, "style", "overflow: hidden; text-overflow: ellipsis; display: -webkit-box; -webkit-line-clamp: 2; line-clamp: 2; -webkit-box-orient: vertical; font-size: 12px;");
                            builder.AddContent(149, menuArticle.Description);
                            builder.CloseElement();
                            builder.AddMarkupContent(150, "\r\n                                                ");

                            builder.OpenElement(151, "div");
                            builder.AddAttribute(152, "class", "d-flex justify-content-start align-items-center gap-1");
                            // Each entry's Value list adds one 20×20 icon per allergen string,
                            // with the file name coming from Utilities.GetAllergenImage under
                            // /img/; empty lists add nothing.
                            foreach (AllergensList allergens in menuArticle.Allergens_list)
                            {
                                if (allergens.Value.Count > 0)
                                {
                                    foreach (string allergen in allergens.Value)
                                    {
                                        builder.OpenElement(153, "img");
                                        builder.AddAttribute(154, "src", "/img/" + Utilities.GetAllergenImage(allergen));
                                        builder.AddAttribute(155, "height", "20");
                                        builder.AddAttribute(156, "width", "20");
                                        builder.CloseElement();
                                    }
                                }
                            }
                            // Any non-zero Vegan or Vegetarian value shows the matching icon.
                            if (menuArticle.Vegan != 0)
                            {
                                builder.AddMarkupContent(157, "<img src=\"/img/vegan.png\" height=\"20\" width=\"20\">");
                            }
                            if (menuArticle.Vegetarian != 0)
                            {
                                builder.AddMarkupContent(158, "<img src=\"/img/vegetarian.png\" height=\"20\" width=\"20\">");
                            }
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(159, "\r\n                                            ");

                            builder.OpenElement(160, "div");
                            builder.AddAttribute(161, "class", "col-2 p-1 d-flex flex-column align-items-end justify-content-between");
                            builder.OpenElement(162, "p");
                            builder.AddAttribute(163, "id", "Price+" + menuArticle.Id);
                            builder.AddAttribute(164, "class", "m-0 fw-bold px-2 notranslate");
                            builder.AddAttribute(165, "style", "background-image: url('/img/MyQrMenu/BackPrice.svg'); background-repeat: no-repeat; background-size: cover; font-size:14px;");
                            // Sale_price is written as it stands, followed by a euro sign; its
                            // format depends on the property's type and the current culture.
                            builder.AddContent(166, menuArticle.Sale_price);
                            builder.AddMarkupContent(167, "€");
                            builder.CloseElement();
                            builder.AddMarkupContent(168, "\r\n                                                ");
                            // Rendered empty with an id keyed by article Id; this component never
                            // writes into it, leaving it for page script to address.
                            builder.OpenElement(169, "p");
                            builder.AddAttribute(170, "id", "number_" + menuArticle.Id);
                            builder.AddAttribute(171, "class", "m-0 text-start text-break");
                            builder.AddAttribute(172, "style", "font-size: 14px;");
                            builder.CloseElement();
                            builder.AddMarkupContent(173, "\r\n                                                ");
                            builder.AddMarkupContent(174, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-plus-circle\" viewBox=\"0 0 16 16\"><path d=\"M8 15A7 7 0 1 1 8 1a7 7 0 0 1 0 14m0 1A8 8 0 1 0 8 0a8 8 0 0 0 0 16\"></path>\r\n                                                    <path d=\"M8 4a.5.5 0 0 1 .5.5v3h3a.5.5 0 0 1 0 1h-3v3a.5.5 0 0 1-1 0v-3h-3a.5.5 0 0 1 0-1h3v-3A.5.5 0 0 1 8 4\"></path></svg>");
                            // Closes, in order, the price column, the grid-item card and its
                            // wrapper.
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        // Closes the grid-container, then the family block; the group container
                        // closes after all its families.
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            if (setting != null)
            {
                // Turns each literal two-character backslash-n sequence in FooterText into <br>.
                // The text is then emitted as a MarkupString, so any HTML it holds, including the
                // <br> tags from the defaults, is inserted unescaped.
                string footer = setting.FooterText.Replace("\\n", "<br>");
                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "d-flex justify-content-center align-items-end bgColorWhite");
                builder.AddAttribute(177, "style", "flex: 0 0 auto; width: 100%;");
                builder.OpenElement(178, "p");
                builder.AddAttribute(179, "class", "m-0 text-center text-break");
                builder.AddAttribute(180, "style", "font-size: 8px;");
                // The executing assembly's version is appended to the footer on every render.
                builder.AddContent(181, (MarkupString)$"{footer} Desarrollado por Altatra, S.A.v.{Assembly.GetExecutingAssembly().GetName().Version}");
                builder.CloseElement();
                builder.CloseElement();

                // The floating button and its menu exist only when Premium equals 1.
                if (setting.Premium == 1)
                {
                    // With no invoice (idFactura 0), both toggle attributes are null and so
                    // omitted; the icon shows a cart and a click runs GoToCart. With an invoice,
                    // the element is a Bootstrap dropdown with a raised-hand icon, and the click
                    // callback does nothing.
                    bool withoutInvoice = idFactura == 0;
                    builder.OpenElement(182, "div");
                    builder.AddAttribute(183, "class", "dropup p-0 position-fixed bottom-0 end-0");
                    builder.OpenElement(184, "p");
                    builder.AddAttribute(185, "id", "rightBottomCircle");
                    builder.AddAttribute(186, "class", "m-0 roundedElement d-flex align-items-center justify-content-center");
                    builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateCallback()));
                    builder.AddAttribute(188, "data-bs-toggle", withoutInvoice ? null : "dropdown");
                    builder.AddAttribute(189, "aria-expanded", withoutInvoice ? null : "false");
                    builder.OpenElement(190, "i");
                    builder.AddAttribute(191, "class", "bi " + (withoutInvoice ? "bi-cart4" : "bi-person-raised-hand"));
                    builder.AddAttribute(192, "style", "font-size: 28px;");
                    builder.CloseElement();
                    builder.AddMarkupContent(193, "\r\n                    ");
                    builder.OpenElement(194, "span");
                    // d-none hides the red badge whenever TotalCart is null or empty.
                    builder.AddAttribute(195, "class", "position-absolute top-0 translate-middle badge rounded-pill bg-danger " + (string.IsNullOrEmpty(TotalCart) ? "d-none" : ""));
                    builder.AddAttribute(196, "style", "font-size: 10px;");
                    builder.AddContent(197, TotalCart);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(198, "\r\n                ");
                    builder.OpenElement(199, "ul");
                    builder.AddAttribute(200, "class", "dropdown-menu dropdown-menu-dark");
                    // Inline script opens the waiter modal built at the top of this method.
                    builder.AddMarkupContent(201, "<li><a class=\"dropdown-item d-flex justify-content-center align-items-center gap-1\" onclick=\"openModal('waiterModal')\">Asistencia del camarero <i class=\"bi bi-bell-fill\"></i></a></li>\r\n                    ");
                    builder.OpenElement(202, "li");
                    builder.OpenElement(203, "a");
                    builder.AddAttribute(204, "class", "dropdown-item d-flex justify-content-center align-items-center gap-1");
                    // Client-side navigation to the ticket page, without a full reload.
                    builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => navigationManager.NavigateTo("/ticketpremium", false)));
                    builder.AddMarkupContent(206, "Consultar ticket <i class=\"bi bi-receipt\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(207, "\r\n                    ");
                    builder.OpenElement(208, "li");
                    builder.OpenElement(209, "a");
                    builder.AddAttribute(210, "class", "dropdown-item d-flex justify-content-center align-items-center gap-1");
                    // Reaches the cart page only if the stored cart has items.
                    builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToCart));
                    builder.AddContent(212, "Ir al carrito ");
                    builder.AddContent(213, TotalCart);
                    builder.AddMarkupContent(214, " <i class=\"bi bi-cart4\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // Drawn last in the column so the unavailable-menu message appears below the menu
            // area.
            if (Content != null)
            {
                builder.OpenElement(215, "div");
                builder.AddAttribute(216, "class", "d-flex justify-content-center align-items-center");
                builder.OpenElement(217, "p");
                builder.AddAttribute(218, "class", "m-0 bg-info text-black fw-bold text-center rounded-2 p-2");
                builder.AddContent(219, Content);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The popup exists only while article is set. Its OnClose runs hideArticle, which
            // clears the field and refreshes the cart label.
            if (article != null)
            {
                builder.OpenComponent<ArticlePremium>(220);
                builder.AddComponentParameter(221, "article", article);
                builder.AddComponentParameter(222, "OnClose", EventCallback.Factory.Create(this, hideArticle));
                builder.CloseComponent();
            }
            // Shown while orderResult holds true or false; closing it sets the field back to null.
            if (orderResult.HasValue)
            {
                builder.OpenComponent<OrderStatusToast>(223);
                builder.AddComponentParameter(224, "Result", orderResult);
                builder.AddComponentParameter(225, "OnClose", EventCallback.Factory.Create(this, CloseOrderStatusToast));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Storage keys are built from uri, so each scanned uri keeps its own cache; for example,
        /// uri "abc" reads "setting-abc" and "root-abc".
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                string uri = localStorage.GetItemAsString("uri");

                setting = localStorage.GetItem<SettingsModel>("setting-" + uri);
                root = localStorage.GetItem<Root>("root-" + uri);
                idFactura = localStorage.GetItem<int>("idFactura");
                voiceOn = localStorage.GetItem<bool?>("voiceOn") ?? false;
                if (setting != null)
                {
                    // Default icon, banner and footer are assigned here and again in
                    // BackgroundLoading, so the render code can rely on UrlImage and
                    // UrlimageBanner being non-empty.
                    if (string.IsNullOrEmpty(setting.UrlImage))
                    {
                        setting.UrlImage = "/img/banner_atecarta_icon.jpeg";
                    }
                    if (string.IsNullOrEmpty(setting.UrlimageBanner))
                    {
                        setting.UrlimageBanner = "/img/banner_atecarta.jpeg";
                    }
                    // With no footer text, the phone, address, current year and title are
                    // combined. When footer text exists but both Tlf and Dir are null, the
                    // existing text is replaced with just the year and title.
                    if (string.IsNullOrEmpty(setting.FooterText))
                    {
                        setting.FooterText = $"{setting.Tlf} {setting.Dir} <br> @{DateTime.Now.Year} {setting.TitleText} <br>";
                    }
                    else if (setting.Tlf == null && setting.Dir == null)
                    {
                        setting.FooterText = $"@{DateTime.Now.Year} {setting.TitleText} <br>";
                    }
                }
                
                // An absent or empty menu only sets the message; the rest of the page still
                // renders.
                if (root == null || root.Groups.Count == 0)
                {
                    Content = "No se ha encontrado ningún menú disponible en este momento. Escanea nuevamente el código QR.";
                }
                
                cartList = localStorage.GetItem<Cart>("cartList");
                // One item or fewer gets the singular word. For example, 1 item totalling 4.5
                // gives "1 artículo:  4.50€"; an empty or missing cart clears the label.
                if (cartList != null && cartList.NumberOfItems != 0)
                {
                    string item = cartList.NumberOfItems <= 1 ? $"{cartList.NumberOfItems} artículo" : $"{cartList.NumberOfItems} artículos";
                    TotalCart = $"{item}:  {cartList.Total.ToString("F2")}€";
                }
                else
                {
                    TotalCart = null;
                }
                // A stored order result shows the status toast; this method reads the entry but
                // does not remove it.
                orderResult = localStorage.GetItem<bool?>("OrderResult");
                

                // The load runs without being awaited, so initialization finishes with the cached
                // data and BackgroundLoading re-renders once fresh data arrives.
                if (sessionStorage.GetItem<bool>("LoadInBackground"))
                {
                    Task.Run(BackgroundLoading);
                }
            }
            catch (Exception)
            {
                Content = "No se ha encontrado ningún menú disponible en este momento. Disculpe las molestias, le pedimos amablemente que escanee nuevamente el código QR.";
            }
            StateHasChanged();
        }

        /// <summary>
        /// Runs only after the first render, once the DOM ids exist. MenuIsLoadedPremium always
        /// runs, and ShowCartItemsInMenu runs only for premium settings.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await jsRuntime.InvokeVoidAsync("MenuIsLoadedPremium");
                if (setting?.Premium == 1)
                {
                    await jsRuntime.InvokeVoidAsync("ShowCartItemsInMenu");
                }
            }
        }

        /// <summary>
        /// Builds the request with IdTerminal, or 1 when that is null, the Uuid, and the message
        /// followed by " en la mesa " and the stored table value. It then posts it to "waiterCall".
        /// A success body is parsed as a bool and passed to the script; a non-success status, a
        /// body other than true/false (bool.Parse throws) or a request exception all pass false.
        /// </summary>
        public async void WaiterCall(string message)
        {
            WaiterCall waiterCall = new WaiterCall { TpvId = setting.IdTerminal ?? 1, Uuid = setting.Uuid, Message = message + " en la mesa " + localStorage.GetItemAsString("table") };
            try
            {
                HttpResponseMessage response = await Utilities.MakeRequestAsync("waiterCall", HttpMethod.Post, waiterCall);
                if (response.IsSuccessStatusCode)
                {
                    await jsRuntime.InvokeVoidAsync("waiterCall", bool.Parse(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    await jsRuntime.InvokeVoidAsync("waiterCall", false);
                }
            }
            catch
            {
                await jsRuntime.InvokeVoidAsync("waiterCall", false);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Scroll handling lives in page script; this only forwards the event.
        /// </summary>
        protected async Task MenuScroll()
        {
            await jsRuntime.InvokeVoidAsync("HandleScrollPremium");
        }

        /// <summary>
        /// Article currently shown in the popup; null means no popup.
        /// </summary>
        private Article? article;
        private void OpenArticlePopUp(Article art)
        {
            article = art;
            StateHasChanged();
        }
        /// <summary>
        /// Clears the article and re-renders at once to remove the popup. For premium settings it
        /// then refreshes the cart badges through script and rebuilds TotalCart from the stored
        /// cart, using the same singular/plural rule as OnInitialized.
        /// </summary>
        private async void hideArticle()
        {
            article = null;
            StateHasChanged();
            if (setting?.Premium == 1)
            {
                await jsRuntime.InvokeVoidAsync("ShowCartItemsInMenu");
                cartList = localStorage.GetItem<Cart>("cartList");
                if (cartList != null && cartList.NumberOfItems != 0)
                {
                    string item = (cartList.NumberOfItems > 1 ? $"{cartList.NumberOfItems} artículos" : $"{cartList.NumberOfItems} artículo");
                    TotalCart = $"{item}:  {cartList.Total.ToString("F2")}€";
                }
                else
                {
                    TotalCart = null;
                }

            }
            StateHasChanged();
        }

        /// <summary>
        /// Chosen at render time from idFactura: 0 yields GoToCart, and any other value yields a
        /// no-op, leaving the click to the Bootstrap dropdown.
        /// </summary>
        private Action CreateCallback()
        {
            if (idFactura == 0)
            {
                return () => GoToCart();
            }
            else
            {
                return () => { };
            }
        }
        /// <summary>
        /// Re-reads the cart from storage rather than relying on the field, so a missing or empty
        /// cart leaves the user on the menu.
        /// </summary>
        private void GoToCart()
        {
            cartList = localStorage.GetItem<Cart>("cartList");
            if (cartList != null && cartList.NumberOfItems != 0)
            {
                navigationManager.NavigateTo("/cartpremium", false);
            }
        }


        /// <summary>
        /// Order outcome read from storage; any non-null value keeps the status toast rendered.
        /// </summary>
        private bool? orderResult;

        private void CloseOrderStatusToast()
        {
            orderResult = null;
            StateHasChanged();
        }


        /// <summary>
        /// Removes the session flag first, so a later initialization in the same session does not
        /// start the load again. Settings fall back to the cached copy when the fetch returns null.
        /// After DoSetS3imgs, info and articles are fetched in parallel from the same settings
        /// object.
        /// </summary>
        private async Task BackgroundLoading()
        {
            sessionStorage.RemoveItem("LoadInBackground");
            string uri = localStorage.GetItemAsString("uri");
            setting = await Utilities.GetSettings(uri) ?? setting;
            await Utilities.DoSetS3imgs(setting.Uuid);
            var infoTask = Task.Run(() => Utilities.DoGetInfo(setting));
            var artTask = Task.Run(() => Utilities.DoGetArticles(setting));
            await Task.WhenAll(infoTask, artTask);
            // Accede a los resultados
            setting = infoTask.Result;
            if (setting != null)
            {
                localStorage.SetItem("setting-" + uri, setting);
            }
            // A null article result keeps the previous menu; any non-null menu is stored under
            // root-{uri}.
            root = artTask.Result ?? root;
            if (root != null)
            {
                localStorage.SetItem("root-" + uri, root);
            }
            // Fresh settings may lack images or footer text, so the same defaults as in
            // OnInitialized are applied again before re-rendering.
            if (setting != null)
            {
                if (string.IsNullOrEmpty(setting.UrlImage))
                {
                    setting.UrlImage = "/img/banner_atecarta_icon.jpeg";
                }
                if (string.IsNullOrEmpty(setting.UrlimageBanner))
                {
                    setting.UrlimageBanner = "/img/banner_atecarta.jpeg";
                }
                if (string.IsNullOrEmpty(setting.FooterText))
                {
                    setting.FooterText = $"{setting.Tlf} {setting.Dir} <br> @{DateTime.Now.Year} {setting.TitleText} <br>";
                }
                else if (setting.Tlf == null && setting.Dir == null)
                {
                    setting.FooterText = $"@{DateTime.Now.Year} {setting.TitleText} <br>";
                }
            }
            StateHasChanged();
        }

    }
}
