// Stand-in for the game's item server: the four calls that game_data_manager makes, on the
// runtime's HttpListener at http://127.0.0.1:PORT/item_server/API/, users held in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

// Serves GetUserInfo, UpdateUserInfo, Deposit and Withdrawal from memory on a background thread
// while the main thread sleeps. An unknown usn gets the next user number, while an unknown user
// number or endpoint gets 404 with an empty body. Deposit and Withdrawal answer with the new
// balance only.
int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
try { ItemServer.Start(port); }
catch (HttpListenerException e)
{
    Console.WriteLine($"item_server: {e.Message}");
    return;
}
Console.WriteLine($"item_server listening on http://127.0.0.1:{port}/item_server/API/");
Thread.Sleep(Timeout.Infinite);

public static class ItemServer
{
    class User
    {
        public int user_no, current_currency;
        public string game_data = "";
    }

    static readonly Dictionary<string, User> by_device = new Dictionary<string, User>();
    static readonly Dictionary<int, User> by_no = new Dictionary<int, User>();

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/item_server/API/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Answer(listener.GetContext()); }
                catch (Exception) { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static int Number(string text) => int.TryParse(text, out int n) ? n : 0;

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var query = request.HttpMethod == "POST"
            ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd())
            : request.QueryString;
        object answer = null;
        lock (by_no)
        {
            User user = null;
            switch (request.Url.Segments[^1])
            {
                case "GetUserInfo":
                    string device = query["usn"] ?? "";
                    if (!by_device.TryGetValue(device, out user))
                    {
                        user = by_device[device] = new User { user_no = by_no.Count + 1 };
                        by_no[user.user_no] = user;
                    }
                    break;
                case "UpdateUserInfo":
                    if (by_no.TryGetValue(Number(query["user_no"]), out user)) user.game_data = query["game_data"] ?? "";
                    break;
                case "Deposit":
                case "Withdrawal":
                    if (by_no.TryGetValue(Number(query["user_no"]), out user))
                    {
                        int quantity = Number(query["quantity"]);
                        user.current_currency += request.Url.Segments[^1] == "Deposit" ? quantity : -quantity;
                        answer = new { Data = new { user.current_currency } };
                    }
                    break;
            }
            if (user != null) answer ??= new { Data = new { user.user_no, user.current_currency, user.game_data } };
        }
        context.Response.StatusCode = answer == null ? 404 : 200;
        var body = Encoding.UTF8.GetBytes(answer == null ? "" : JsonSerializer.Serialize(answer));
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
}
