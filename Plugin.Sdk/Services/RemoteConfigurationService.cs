using System;
using System.IO;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Plugin.Sdk.Services;

/// <summary>
/// Конфигурация плагина в файле JSON
/// </summary>
public class RemoteConfigurationService<T> where T : new()
{
    private readonly string _path;
    private readonly Subject<T> _changed = new();

    public RemoteConfigurationService(string path)
    {
        _path = path;
        Configuration = File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
    }

    /// <summary>
    /// Текущая конфигурация
    /// </summary>
    public T Configuration { get; }

    /// <summary>
    /// Сохранённая конфигурация
    /// </summary>
    public IObservable<T> Changed => _changed;

    /// <summary>
    /// Конфигурация в JSON, защищённая DPAPI для текущего пользователя, в Base64
    /// </summary>
    public string EncryptedConfiguration => Convert.ToBase64String(ProtectedData.Protect(
        Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Configuration)), null, DataProtectionScope.CurrentUser));

    /// <summary>
    /// Запись конфигурации в файл
    /// </summary>
    public void Save()
    {
        File.WriteAllText(_path, JsonConvert.SerializeObject(Configuration, Formatting.Indented));
        _changed.OnNext(Configuration);
    }
}
