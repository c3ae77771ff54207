/*
 * Provides the shared test harness. BrowserJsRuntime plays the browser for JS interop, and
 * BackendFixture starts the stub backend once for the "app" collection and points Utilities.apiUrl
 * and CartPremium.payTefUrl at it. AppTest wires the same services as Program.cs over that fake
 * browser. Each test gets a fresh bUnit context and fresh storage, but all tests share one
 * backend, so its orders, waiter calls and transactions accumulate across tests. Helpers open the
 * landing for a slug, retry an assertion for up to ten seconds and click an element by its text.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using TordeLix.Pages.Premium;
using TordeLix.Utils;

namespace TordeLix.Tests;

// The browser as the components see it: localStorage and sessionStorage over dictionaries,
// the combo borders that app.js sets, and every other call recorded.
public class BrowserJsRuntime : IJSInProcessRuntime
{
    /// <summary>
    /// Values are the JSON strings the storage services write. Local and Session are kept apart, so
    /// a key set in one is never seen in the other.
    /// </summary>
    public Dictionary<string, string> Local { get; } = new();
    public Dictionary<string, string> Session { get; } = new();
    /// <summary>
    /// Holds the element ids that ChangeTheCombos marked as selected. UncheckAllCombos clears the
    /// set, and the border eval below reads it back.
    /// </summary>
    public HashSet<string> MarkedCombos { get; } = new();
    /// <summary>
    /// Each invocation, storage ones included, is appended after it is handled, under a lock on the
    /// list itself.
    /// </summary>
    public List<(string Name, object?[] Args)> Calls { get; } = new();

    public TValue Invoke<TValue>(string identifier, params object?[]? args)
    {
        // A call without arguments gets an empty array, so the cases below and the recorded entry
        // never see null.
        args ??= [];
        // The prefix picks the store. Any other identifier leaves storage null, so the three
        // storage cases cannot match it.
        var storage = identifier.StartsWith("localStorage.") ? Local : identifier.StartsWith("sessionStorage.") ? Session : null;
        object? result = null;
        // Only the last dotted segment selects the case, e.g. "sessionStorage.getItem" gives
        // "getItem". For any other name, result stays null.
        switch (identifier.Split('.').Last())
        {
            // A missing key yields null, as the browser's getItem does.
            case "getItem" when storage != null: result = storage.GetValueOrDefault((string)args[0]!); break;
            case "setItem" when storage != null: storage[(string)args[0]!] = (string)args[1]!; break;
            case "removeItem" when storage != null: storage.Remove((string)args[0]!); break;
            case "UncheckAllCombos": MarkedCombos.Clear(); break;
            // The second argument is the checked state. A call with false is only recorded and
            // leaves the set unchanged.
            case "ChangeTheCombos" when (bool)args[1]!: MarkedCombos.Add((string)args[0]!); break;
            // Answers only scripts that touch .style.border. The id inside getElementById('…') is
            // pulled out, and the result says whether that combo is marked. For example, after
            // ChangeTheCombos("comboDiv-504", true), a script on comboDiv-504 gives true.
            case "eval" when ((string)args[0]!).Contains(".style.border"):
                result = MarkedCombos.Contains(Regex.Match((string)args[0]!, @"getElementById\('([^']+)'\)").Groups[1].Value);
                break;
        }
        lock (Calls) Calls.Add((identifier, args));
        return (TValue)result!;
    }

    /// <summary>
    /// Async calls run the same synchronous handler, so async and sync interop share the state
    /// above.
    /// </summary>
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => ValueTask.FromResult(Invoke<TValue>(identifier, args));
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => InvokeAsync<TValue>(identifier, args);

    public bool WasCalled(string name) { lock (Calls) return Calls.Any(c => c.Name == name); }
}

// The stand-in backend and card gateway from stubs/, on this machine, with the app's addresses pointed at it.
public class BackendFixture : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port. The real address is read from App.Urls
    /// after the server starts.
    /// </summary>
    public WebApplication App { get; } = Backend.Stub.Create("http://127.0.0.1:0");
    /// <summary>
    /// This singleton holds every order, waiter call and transaction made by all tests in the
    /// collection.
    /// </summary>
    public Backend.Store Store => App.Services.GetRequiredService<Backend.Store>();

    public async Task InitializeAsync()
    {
        await App.StartAsync();
        // The static addresses are overwritten once the server is listening, before any test in
        // the collection runs.
        Utilities.apiUrl = App.Urls.First() + "/api/";
        CartPremium.payTefUrl = App.Urls.First() + "/online/startTransactionForm";
    }

    public async Task DisposeAsync() => await App.DisposeAsync();
}

/// <summary>
/// Every test class joins this collection, so they share one backend and xUnit runs them one at a
/// time. As a result, the static addresses and process-wide culture are not changed under a running
/// test.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<BackendFixture>;

// The services as Program.cs joins them, over the test browser.
[Collection("app")]
public abstract class AppTest : BunitContext
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with empty storage and no
    /// recorded calls.
    /// </summary>
    protected readonly BrowserJsRuntime Browser = new();
    protected readonly BackendFixture Backend;

    static AppTest()
    {
        Environment.SetEnvironmentVariable("TZ", "America/Mexico_City"); // the diner's device is not on UTC
        // Cached zone data is cleared so that the new TZ is picked up. This runs once, before the
        // first AppTest is created.
        TimeZoneInfo.ClearCachedData();
    }

    protected AppTest(BackendFixture backend)
    {
        Backend = backend;
        // Uses the Spanish culture as Program.cs does, and sets it on the current thread too, so
        // amounts show a comma, e.g. 22,00.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        // Registered as IJSRuntime so that the storage services and components talk to the fake
        // browser.
        Services.AddSingleton<IJSRuntime>(Browser);
        Services.AddBlazoredLocalStorage();
        Services.AddBlazoredSessionStorage();
        Services.AddLocalization();
    }

    /// <summary>
    /// The upper bound used by WaitForAssertion and Eventually.
    /// </summary>
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    protected ISyncLocalStorageService LocalStorage => Services.GetRequiredService<ISyncLocalStorageService>();
    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    // The diner scans the QR code of a restaurant: the landing loads and caches its settings and menu.
    protected IRenderedComponent<TordeLix.Pages.Index> OpenLanding(string slug)
    {
        // The slug goes in as the bare query string, e.g. /?demo.
        Navigation.NavigateTo("/?" + slug);
        var landing = Render<TordeLix.Pages.Index>();
        // Waits for either outcome, so both a known and an unknown slug return.
        landing.WaitForAssertion(() => Assert.True(landing.Markup.Contains("Ir al menú") || landing.Markup.Contains("Página no encontrada")), Wait);
        landing.InvokeAsync(() => { }).Wait(); // the rest of its start runs before the test goes on
        return landing;
    }

    protected static void Eventually(Action assertion)
    {
        // Retries every 50 ms. Once the time is up, the exception filter is false and the last
        // failure propagates.
        var end = DateTime.Now + Wait;
        while (true)
        {
            try { assertion(); return; }
            catch (Exception) when (DateTime.Now < end) { Thread.Sleep(50); }
        }
    }

    /// <summary>
    /// Clicks the first element matching the selector whose text contains the given text, and
    /// throws if none does.
    /// </summary>
    protected static void Click<T>(IRenderedComponent<T> component, string selector, string text) where T : IComponent =>
        component.FindAll(selector).First(element => element.TextContent.Contains(text)).Click();
}
