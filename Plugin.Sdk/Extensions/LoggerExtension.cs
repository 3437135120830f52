using Serilog;

namespace Plugin.Sdk.Extensions;

public static class LoggerExtension
{
    /// <summary>
    /// Тот же журнал, но событие не уходит в трекер ошибок
    /// </summary>
    public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
}
