/*
 * Renders the landing page at the root route and fills local storage with data for the key taken
 * from the address. OnInitializedAsync reads the text after "?" as that key. It then either
 * fetches settings, info and articles through Utilities and caches them, or reuses the cached
 * settings and sets a session flag. The fields it sets drive BuildRenderTree: badResponse swaps
 * the title and logo for a not-found message, and showButton swaps the loading image for the menu
 * button. After the first render a JavaScript slider function is called, and the gear menu toggles
 * a stored audio preference.
 */
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Settings;
using TordeLix.Utils;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace TordeLix.Pages;

[Route("/")]
public class Index : ComponentBase
{
    [Inject]
    IStringLocalizer<Resources.IconsResource> Localizer { get; set; }
    [Inject]
    IJSRuntime jsRuntime { get; set; }
    [Inject]
    NavigationManager navigationManager { get; set; }
    [Inject]
    ISyncSessionStorageService sessionStorage { get; set; }
    [Inject]
    ISyncLocalStorageService localStorage { get; set; }

    /// <summary>
    /// Default slides. OnInitializedAsync replaces them only when the settings' Homeimages string
    /// holds at least two entries separated by ';'.
    /// </summary>
    private string[] homeImages { get; set; } = new string[] { "/img/landing1.jpg", "/img/landing2.jpg", "/img/landing3.jpg" };
    private SettingsModel setting;
    private Root root;
    /// <summary>
    /// Becomes true once settings were fetched or the cached branch ran. Until then the middle area
    /// shows the loading image instead of the menu button.
    /// </summary>
    private bool showButton = false;
    /// <summary>
    /// Set when the query key is empty or the settings fetch returns null. It hides the title,
    /// logo, loading image and button, and shows the not-found text instead.
    /// </summary>
    private bool badResponse = false;
    private bool voiceOn = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "landingPageSlider");
        builder.AddAttribute(2, "class", "flex-column");
        builder.AddAttribute(3, "style", "width:100%; height: 100%; background-size: 100% 100%; background-color: currentColor;");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "id", "slider");
        builder.AddAttribute(6, "class", "d-none");
        // Every slide reuses sequence numbers 7 to 11, because a sequence number marks a position
        // in the code, not an item in the loop.
        foreach (string image in homeImages)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "slide");
            builder.OpenElement(9, "img");
            builder.AddAttribute(10, "src", image);
            builder.AddAttribute(11, "alt", image);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n    ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex-column d-flex justify-content-center align-items-center p-2");
        builder.AddAttribute(15, "style", "height: 34%; width: 100%;");
        if (!badResponse)
        {
            // setting can be null even when showButton is true, for example when the info fetch
            // returns null or when only root is cached. The title and logo are skipped in that
            // case.
            if (setting is not null)
            {
                builder.OpenElement(16, "p");
                builder.AddAttribute(17, "id", "landingPageTitle");
                builder.AddAttribute(18, "class", "m-0 text-break notranslate");
                builder.AddContent(19, setting.TitleText);
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n                ");
                builder.OpenElement(21, "img");
                builder.AddAttribute(22, "src", setting.Logo);
                builder.AddAttribute(23, "style", "width: auto; height: auto; margin-top: 35px; max-height: 120px; max-width: 320px;");
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(24, "<p class=\"m-0 fs-1 text-break text-black bg-white\" style=\"opacity: 75%;\">Página no encontrada</p>\r\n            ");
            builder.AddMarkupContent(25, "<p class=\"m-0 text-break small text-black bg-white\" style=\"opacity: 75%;\">Lo sentimos, la página a la que intenta acceder no existe.</p>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n    ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "d-flex justify-content-center align-items-center");
        builder.AddAttribute(29, "style", "height: 33%; width: 100%;");
        if (!badResponse)
        {
            if (!showButton)
            {
                builder.AddMarkupContent(30, "<img src=\"/img/loadingImages.gif\" style=\"width: 64px; height: 64px;\">");
            }
            else
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "class", "btn");
                builder.AddAttribute(33, "style", "z-index: 1; padding: 10px 20px; text-align: center; background-color: black; color: #fff; border: none; border-radius: 5px; text-decoration: none; cursor: pointer; opacity: 90%;");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToMenu));
                builder.AddMarkupContent(35, "\r\n                    Ir al menú\r\n                ");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n    ");
        builder.AddMarkupContent(37, "<div class=\"d-flex justify-content-center align-items-center\" style=\"height: 23%; width: 100%;\"><img src=\"/img/logo_zendeno.png\" alt=\"logo\" style=\"height: 30px;\"></div>\r\n    ");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "d-flex justify-content-end align-items-end");
        builder.AddAttribute(40, "style", "height: 10%; width: 100%;");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "dropstart p-0 m-1");
        builder.AddMarkupContent(43, "<i class=\"bi bi-gear-fill text-white d-flex justify-content-center align-items-center\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\" style=\"font-size: 20px;\"></i>\r\n            ");
        builder.OpenElement(44, "ul");
        builder.AddAttribute(45, "class", "dropdown-menu dropdown-menu-dark");
        builder.OpenElement(46, "li");
        builder.OpenElement(47, "a");
        builder.AddAttribute(48, "class", "dropdown-item d-flex justify-content-center align-items-center gap-1");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ControlAudio));
        // The MarkupString cast makes the icon tag render as HTML rather than escaped text. The
        // label offers the opposite of the current voiceOn state.
        builder.AddContent(50, voiceOn
            ? (MarkupString)"Desactivar audio <i class=\"bi bi-volume-mute-fill\"></i>"
            : (MarkupString)"Activar audio <i class=\"bi bi-volume-up-fill\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a query string nothing below runs. badResponse and showButton then both stay
        // false, so the page keeps the loading image and shows no title.
        if (navigationManager.Uri.Contains("?"))
        {
            // The cart entry is cleared on every visit that carries a query, whether or not data
            // is fetched afterwards.
            localStorage.RemoveItem("cartList");
            var url = new Uri(navigationManager.Uri);
            string query = url.Query;
            // Drops the leading '?'. For an address ending in /?abc the query is "?abc" and the
            // key is "abc"; any further parameters stay part of the key.
            string uri = query.Substring(1);
            if (!string.IsNullOrEmpty(uri))
            {
                // The key is stored before any fetch, so it stays in storage even if the settings
                // request below returns null.
                localStorage.SetItemAsString("uri", uri);
                // Fetches only when neither cached entry exists. If just one of root or settings
                // is cached, the else branch runs and setting may come back null.
                if (localStorage.GetItem<Root>("root-" + uri) == null && localStorage.GetItem<SettingsModel>("setting-" + uri) == null)
                {
                    setting = await Utils.Utilities.GetSettings(uri);
                    if (setting is not null)
                    {
                        if(!string.IsNullOrEmpty(setting.Homeimages))
                        {
                            // For "a.jpg;b.jpg" the split yields two entries, which replace the
                            // defaults. A single "a.jpg" yields one entry, so the three defaults
                            // stay.
                            string[] imgSplit = setting.Homeimages.Split(';');
                            if (imgSplit.Length > 1)
                            {
                                homeImages = imgSplit;
                                StateHasChanged();
                            }
                        }

                        // This call is awaited on its own, so it completes before the info and
                        // article requests start.
                        await Utils.Utilities.DoSetS3imgs(setting.Uuid);

                        // Both requests run in parallel on the thread pool. After WhenAll, reading
                        // Result does not block, since both tasks have finished; if either throws,
                        // WhenAll rethrows and the rest of this method is skipped.
                        var infoTask = Task.Run(async () => await Utils.Utilities.DoGetInfo(setting));
                        var artTask = Task.Run(async () => await Utils.Utilities.DoGetArticles(setting));

                        await Task.WhenAll(infoTask, artTask);

                        // The info result replaces the settings fetched above. A null result
                        // leaves setting null: nothing is cached and no title or logo shows, yet
                        // the button still appears.
                        setting = infoTask.Result;
                        if (setting is not null)
                        {
                            localStorage.SetItem<SettingsModel>("setting-" + uri, setting);
                        }
                        root = artTask.Result;
                        if (root is not null)
                        {
                            localStorage.SetItem<Root>("root-" + uri, root);
                        }
                        showButton = true;
                    }
                    else
                    {
                        badResponse = true;
                    }
                }
                else
                {
                    // Cached branch. The stored settings may be null here, in which case the
                    // slides keep their defaults.
                    setting = localStorage.GetItem<SettingsModel>("setting-" + uri);
                    if (setting is not null && !string.IsNullOrEmpty(setting.Homeimages))
                    {
                        string[] imgSplit = setting.Homeimages.Split(';');
                        if (imgSplit.Length > 1)
                        {
                            homeImages = imgSplit;
                            StateHasChanged();
                        }
                    }
                    showButton = true;
                    // Only this cached branch sets the session flag "LoadInBackground".
                    sessionStorage.SetItem("LoadInBackground", true);
                }
            }
            else
            {
                badResponse = true;
            }
            StateHasChanged();
        }
    }    

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs only after the first render, once the elements with ids landingPageSlider and
            // slider exist in the page.
            await this.jsRuntime.InvokeVoidAsync("runLandingPageSlider");
            StateHasChanged();
        }
    }

    private void GoToMenu()
    {
        // forceLoad and replace are both false, so navigation stays client-side and adds a history
        // entry.
        navigationManager.NavigateTo("/menupremium", false, false);
    }

    private void ControlAudio()
    {
        // voiceOn starts false on each visit and is never read back from storage here. Each click
        // flips it and saves the new value under "voiceOn".
        voiceOn = !voiceOn;
        localStorage.SetItem<bool>("voiceOn", voiceOn);
        StateHasChanged();
    }
}
