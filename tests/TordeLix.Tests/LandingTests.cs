using Bunit;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Settings;

namespace TordeLix.Tests;

public class LandingTests(BackendFixture backend) : AppTest(backend)
{
    [Fact]
    public void Landing_LoadsTheRestaurantAndCachesItsMenu()
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo("/?demo");
        var landing = Render<TordeLix.Pages.Index>();

        landing.WaitForAssertion(() => Assert.Contains("Ir al menú", landing.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Restaurante Demo", landing.Find("#landingPageTitle").TextContent);
        Assert.Equal("demo-uuid", LocalStorage.GetItem<SettingsModel>("setting-demo")!.Uuid);
        Assert.Equal(2, LocalStorage.GetItem<Root>("root-demo")!.Groups!.Count);
    }
}
