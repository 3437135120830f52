// Stand-in for the POS host: it hands the plug-in the host's services, creates it, turns typed lines into
// screens (edit <order id>, pay <order id>, any other word: another screen) and disposes it at the end of input.
using System;
using System.IO;
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Host;

var directory = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
Directory.CreateDirectory(directory);
var notifications = new NotificationService();
PluginContext.Operations = new OperationService(new Restaurant("Ресторан"), new Terminal(new Guid("5c1b4f9e-2a3d-4c6e-8f70-1a2b3c4d5e6f"), "Касса 1"));
PluginContext.Notifications = notifications;
PluginContext.Integration = new IntegrationService(directory);

using (new ReissPlugin())
{
    Console.WriteLine($"Plug-in started; log in {Path.Combine(directory, "logs")}");
    while (Console.ReadLine() is { } line)
    {
        var words = line.Split([' '], StringSplitOptions.RemoveEmptyEntries);
        try
        {
            IScreen screen = words.Length == 0 ? new Screen() : words[0] switch
            {
                "edit" => new OrderEditScreen(new Order(Guid.Parse(words[1]))),
                "pay" => new OrderPayScreen(new Order(Guid.Parse(words[1]))),
                _ => new Screen()
            };
            notifications.Screens.OnNext(screen);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}

Console.WriteLine("Plug-in disposed");
