/*
 * Starts the Blazor WebAssembly app: it mounts App on #app, registers local and session storage
 * and localization, and sets the Spanish culture as the default for all threads. Configuration may
 * then override the API and payment gateway addresses before the host runs.
 */
using System.Globalization;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using TordeLix;
using TordeLix.Pages.Premium;
using TordeLix.Utils;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

builder.Services.AddBlazoredLocalStorage();
builder.Services.AddBlazoredSessionStorage();
builder.Services.AddLocalization();

// Los importes se muestran con coma decimal
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-ES");

Utilities.apiUrl = builder.Configuration["ApiUrl"] ?? Utilities.apiUrl;
CartPremium.payTefUrl = builder.Configuration["PayTefUrl"] ?? CartPremium.payTefUrl;

await builder.Build().RunAsync();
