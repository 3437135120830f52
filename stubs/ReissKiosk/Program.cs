// Stand-in for the Reiss (UI) app together with the Reiss service. The service answers on the URL given
// (health, registration, show and hide order, installer download, terminal registration and change) and prints
// what it is asked to show; a typed line "open <order id> [dish ...]" sends the opened order to the plug-in's pipe.
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

if (args.Length < 2)
{
    Console.WriteLine("usage: \"Reiss Kiosk\" <url, e.g. http://localhost:5080/> <installer path>");
    return 1;
}

var installer = args[1];
var terminals = new HashSet<string>();
var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        Handle(await listener.GetContextAsync());
    }
});
Console.WriteLine($"Reiss service on {args[0]}; type: open <order id> [dish ...]");

while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length < 2 || words[0] != "open" || !Guid.TryParse(words[1], out var orderId))
    {
        Console.WriteLine("type: open <order id> [dish ...]");
        continue;
    }

    var dishes = words.Skip(2).Select(name => new { Name = name, Amount = 1, Sum = 0 });
    using var pipe = new NamedPipeClientStream(".", "Reiss.Kiosk", PipeDirection.Out);
    pipe.Connect(5000);
    using var writer = new StreamWriter(pipe);
    writer.WriteLine(JsonSerializer.Serialize(new { OrderId = orderId, Order = new { Items = dishes, RecommendedDishCampaign = Array.Empty<object>() } }));
}

return 0;

void Handle(HttpListenerContext context)
{
    var request = context.Request;
    var body = new StreamReader(request.InputStream).ReadToEnd();
    var route = request.HttpMethod + " " + request.Url!.AbsolutePath.Trim('/');
    var output = Array.Empty<byte>();
    var status = 200;
    if (route != "GET health" && request.Headers["Authorization"]?.Replace("Bearer", "").Trim() is null or "")
    {
        status = 401;
    }
    else switch (route)
    {
        case "GET health":
            break;
        case "POST registration":
            Console.WriteLine($"Terminal {body} registered");
            break;
        case "POST order":
            var order = JsonNode.Parse(body)!;
            Console.WriteLine($"Showing order, status {order["Status"]}: {string.Join(", ", order["Items"]!.AsArray().Select(i => $"{i!["Name"]} x{i["Amount"]}"))}");
            break;
        case "DELETE order":
            Console.WriteLine("Order hidden");
            break;
        case "GET installer":
            output = File.ReadAllBytes(installer);
            break;
        case "POST terminals":
            terminals.Add(JsonNode.Parse(body)!["IikoTerminalId"]!.ToString());
            output = Encoding.UTF8.GetBytes(body);
            Console.WriteLine($"New terminal {body}");
            break;
        case "PUT terminals":
            status = terminals.Contains(JsonNode.Parse(body)!["IikoTerminalId"]!.ToString()) ? 200 : 409;
            break;
        default:
            status = 404;
            break;
    }

    context.Response.StatusCode = status;
    context.Response.ContentLength64 = output.Length;
    context.Response.OutputStream.Write(output);
    context.Response.Close();
}
