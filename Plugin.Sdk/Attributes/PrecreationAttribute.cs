using System;

namespace Plugin.Sdk.Attributes;

/// <summary>
/// Обработчик событий, создаваемый сразу при запуске плагина
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class PrecreationAttribute : Attribute;
