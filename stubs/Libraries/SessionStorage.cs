// Stand-in for the package Blazored.SessionStorage, which the registry doesn't serve.
// Only the members the app uses, over the browser's sessionStorage through IJSInProcessRuntime,
// with values stored as JSON (System.Text.Json), as Blazored.LocalStorage does for localStorage.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage;

public interface ISessionStorageService
{
}

public interface ISyncSessionStorageService
{
    T? GetItem<T>(string key);
    void SetItem<T>(string key, T data);
    void RemoveItem(string key);
}

public class SessionStorageService(IJSRuntime jsRuntime) : ISessionStorageService, ISyncSessionStorageService
{
    private IJSInProcessRuntime Runtime => (IJSInProcessRuntime)jsRuntime;

    public T? GetItem<T>(string key)
    {
        var json = Runtime.Invoke<string?>("sessionStorage.getItem", key);
        return string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json);
    }

    public void SetItem<T>(string key, T data) => Runtime.InvokeVoid("sessionStorage.setItem", key, JsonSerializer.Serialize(data));

    public void RemoveItem(string key) => Runtime.InvokeVoid("sessionStorage.removeItem", key);
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services) => services
        .AddScoped<SessionStorageService>()
        .AddScoped<ISessionStorageService>(provider => provider.GetRequiredService<SessionStorageService>())
        .AddScoped<ISyncSessionStorageService>(provider => provider.GetRequiredService<SessionStorageService>());
}
