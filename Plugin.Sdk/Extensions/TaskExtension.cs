using System.Threading.Tasks;
using Serilog;

namespace Plugin.Sdk.Extensions;

public static class TaskExtension
{
    /// <summary>
    /// Задача идёт дальше без ожидания; её ошибка пишется в журнал
    /// </summary>
    public static void WithoutAwait(this Task task) =>
        task.ContinueWith(t => Log.Error(t.Exception, "Task failed"), TaskContinuationOptions.OnlyOnFaulted);
}
