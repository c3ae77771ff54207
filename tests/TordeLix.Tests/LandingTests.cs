/*
 * Checks the landing page reached by a restaurant's slug. A known slug shows its title and caches
 * setting-<slug> and root-<slug>, while an unknown one shows the not-found text. The gear menu's
 * item flips voiceOn in local storage along with its label.
 */
using Bunit;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Settings;

namespace TordeLix.Tests;

public class LandingTests(BackendFixture backend) : AppTest(backend)
{
    [Fact]
    public void Landing_LoadsTheRestaurantAndCachesItsMenu()
    {
        var landing = OpenLanding("demo");

        Assert.Contains("Ir al menú", landing.Markup);
        Assert.Contains("Restaurante Demo", landing.Find("#landingPageTitle").TextContent);
        Assert.Equal("demo-uuid", LocalStorage.GetItem<SettingsModel>("setting-demo")!.Uuid);
        // The demo menu holds two groups.
        Assert.Equal(2, LocalStorage.GetItem<Root>("root-demo")!.Groups!.Count);
    }

    [Fact]
    public void Landing_OfAnUnknownRestaurant_SaysNotFound()
    {
        var landing = OpenLanding("nope");

        Assert.Contains("Página no encontrada", landing.Markup);
        Assert.DoesNotContain("Ir al menú", landing.Markup);
    }

    [Fact]
    public void Landing_GearMenuTogglesTheAudio()
    {
        var landing = OpenLanding("demo");

        landing.Find("a.dropdown-item").Click();
        // The first click turns audio on from its unset state, and the second turns it off.
        Assert.True(LocalStorage.GetItem<bool>("voiceOn"));
        Assert.Contains("Desactivar audio", landing.Markup);

        landing.Find("a.dropdown-item").Click();
        Assert.False(LocalStorage.GetItem<bool>("voiceOn"));
    }
}
