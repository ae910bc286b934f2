// Runs play/'s scenes on the engine stand-in's frame loop against the item server stand-in,
// started in this process on 127.0.0.1 with ITEM_SERVER pointing at it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    static StringWriter output;
    static int port;
    static HttpListener server;

    static Game()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = ItemServer.Start(port);
        Environment.SetEnvironmentVariable("ITEM_SERVER", $"http://127.0.0.1:{port}/item_server/API/");
        Scenes.Register();
    }

    // A fresh start of the app in the scene, on a new device unless one is given; no frame has run yet.
    public static string Start(string scene = "menu_scene", string device = null)
    {
        device ??= Guid.NewGuid().ToString("N");
        Environment.SetEnvironmentVariable("DEVICE_ID", device);
        Console.SetOut(output = new StringWriter());
        Player.Reset();
        Player.Load(scene);
        return device;
    }

    // As Start, then runs until the player's data has loaded.
    public static string Play(string scene = "menu_scene", string device = null)
    {
        device = Start(scene, device);
        Player.Wait(0.5f);
        return device;
    }

    // Runs the steps with the item server stopped, then starts it again on the same port.
    public static void Offline(Action steps)
    {
        server.Stop();
        try { steps(); }
        finally { server = ItemServer.Start(port); }
    }

    public static void Do(params string[] commands)
    {
        foreach (var command in commands) Program.Command(command);
    }

    public static string Output => output.ToString();

    public static game_data_manager Data => game_data_manager.instance;

    public static T One<T>() where T : Object => Object.FindObjectsOfType<T>().Single();

    public static int Points() => int.Parse(One<Score>().txt_score.text.Substring(7), NumberStyles.AllowThousands);

    public static block_logic Block(int col, int row) =>
        Object.FindObjectsOfType<block_logic>().Single(b => b.GetPosition().x == col && b.GetPosition().y == row);

    // Once the first clears have settled, sets every block so that no line stands: ids run
    // (col + 2 row) % 5, but where a digit in rows (bottom row first) gives the id. Then waits out
    // the combo window. Block (col, row) lies at screen point (7 col, 7 row).
    public static void Board(params string[] rows)
    {
        Player.Wait(4);
        foreach (var block in Object.FindObjectsOfType<block_logic>())
        {
            int col = (int)block.GetPosition().x, row = (int)block.GetPosition().y;
            char given = row < rows.Length && col < rows[row].Length ? rows[row][col] : '.';
            block.SetNormal();
            block.sprite.spriteId = char.IsDigit(given) ? given - '0' : (col + 2 * row) % 5;
        }
        Player.Wait(2.1f);
    }
}
