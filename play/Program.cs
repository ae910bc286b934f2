// The host's part: builds the scenes that Unity would load from its scene files, starts the one
// named by the first argument (menu_scene when none), and runs typed commands, one a line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Each method builds one scene in code; Register maps names to them, and Player.Load runs one
/// after destroying the previous scene's roots that were not kept.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Player.scenes["menu_scene"] = Menu;
        Player.scenes["game_scene"] = Game;
        Player.scenes["shop_ui"] = Shop;
        Player.scenes["itween_sample"] = ITweenSample;
    }

    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        // Offsets count from the parent's world position, or from the origin when there is no
        // parent: a parent at (-40, 40, 0) with y -4 puts the child at (-40, 36, 0).
        go.transform.position = (parent == null ? new Vector3() : parent.position) + new Vector3(x, y, z);
        return go;
    }

    static tk2dTextMesh Text(string name, Transform parent, float x, float y, string text = "")
    {
        var mesh = Make(name, parent, x, y).AddComponent<tk2dTextMesh>();
        mesh.text = text;
        return mesh;
    }

    static tk2dSprite Sprite(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        return Make(name, parent, x, y, z).AddComponent<tk2dSprite>();
    }

    static tk2dUIItem Button(string name, Transform parent, float x, float y)
    {
        var item = Make(name, parent, x, y).AddComponent<tk2dUIItem>();
        // Look lists only objects with an enabled Renderer, so without this the button would not
        // show.
        item.gameObject.AddComponent<Renderer>();
        return item;
    }

    // Gives each text and button field of the script an object of its own, named after the field.
    static T Fill<T>(T script) where T : Component
    {
        // row drops by 4 before each object is made, so the first matched field sits 4 below the
        // script's object and the next 8 below. Texts go at x 0 and buttons at x 20. Only public
        // fields are filled.
        float row = 0;
        foreach (var field in typeof(T).GetFields())
        {
            if (field.FieldType == typeof(tk2dTextMesh)) field.SetValue(script, Text(field.Name, script.transform, 0, row -= 4));
            if (field.FieldType == typeof(tk2dUIItem)) field.SetValue(script, Button(field.Name, script.transform, 20, row -= 4));
        }
        return script;
    }

    static T Prefab<T>(string name, bool shown = false) where T : Component, new()
    {
        var part = Make(name).AddComponent<T>();
        if (shown) part.gameObject.AddComponent<Renderer>();
        // Once it is out of the running scene, the template never gets Start or Update and never
        // shows in Look. Instantiate copies join the scene and keep the Renderer that shown adds.
        Player.Prefab(part.gameObject);
        return part;
    }

    static void Menu()
    {
        var menu = Fill(Make("main_menu").AddComponent<main_menu>());
        menu.start_button.sendMessageTarget = menu.gameObject;
        menu.start_button.SendMessageOnDownMethodName = "ButtonDown";
        foreach (var name in new[] { "coupon", "refresh" })
        {
            var item = Button(name, menu.transform, 40, name == "coupon" ? -4 : -8);
            item.sendMessageTarget = menu.gameObject;
            item.SendMessageOnClickMethodName = name == "coupon" ? "OnCoupon" : "OnRefresh";
        }
    }

    static void Game()
    {
        // block is a template: it and its children are built here, then taken out of the running
        // scene, so only copies of it run.
        var block = Make("block").AddComponent<block_logic>();
        block.sprite = Sprite("sprite", block.transform);
        // The collider lets Physics.Raycast pick a block by its sprite; its 7 by 7 face is the
        // same 7 as block_size.
        block.sprite.gameObject.AddComponent<BoxCollider>().size = new Vector3(7, 7, 1);
        block.coin_sprite = Sprite("coin_sprite", block.transform, 0, 0, -1);
        block.super_coin_sprite = Sprite("super_coin_sprite", block.transform, 0, 0, -1);
        block.explode_select = Sprite("explode_select", block.transform, 0, 0, -2);
        block.slice_effect = Prefab<ParticleSystem>("slice_effect", true);
        block.burning_effect = Prefab<ParticleSystem>("burning_effect", true);
        block.explode_effect = Prefab<ParticleSystem>("explode_effect", true);
        // This runs after every child is attached, since Player.Prefab walks only the children
        // present at the call.
        Player.Prefab(block.gameObject);

        var score = Fill(Make("score", null, -40, 40).AddComponent<Score>());
        score.combo_remain_seconds = 2;
        score.time_up = Fill(Make("time_up").AddComponent<time_up_score>());
        score.time_up.txt_highscore.text = "New High Score!";
        score.time_up.txt_levelup.text = "Level Up!";

        var game = Make("main").AddComponent<main>();
        // It goes on main's object, so the messages swipe_detector sends reach main's methods.
        game.gameObject.AddComponent<swipe_detector>().min_distance = 3;
        game.block = block;
        game.width = 8;
        game.height = 10;
        game.block_size = 7;
        // A tap at screen (24, 35) casts from world (0, 0, -10) along +z, since ScreenPointToRay
        // adds the screen x and y to the camera's.
        game.gameCam = Make("gameCam", null, -24, -35, -10).AddComponent<Camera>();
        game.bg = Sprite("bg", null, 0, 0, 10);
        game.coin_ui = Sprite("coin_ui", null, -30, 40);
        game.clear_audio = Prefab<AudioSource>("clear_audio");
        game.swap_audio = Prefab<AudioSource>("swap_audio");
        game.back_to_main_btn = Button("back_to_main_btn", null, 30, 40);
        game.score = score;

        var pause = Make("pause_dialog").AddComponent<pause_dialog>();
        pause.pause_btn = Button("pause_btn", null, 30, 45);
        pause.dialog = Make("dialog");
        Text("paused", pause.dialog.transform, 0, 0, "Paused");
        pause.continue_btn = Button("continue_btn", pause.dialog.transform, 0, -5);
        pause.score = score;
    }

    static void Shop()
    {
        Fill(Make("shop_menu").AddComponent<shop_menu>()).txt_not_enough_coin.text = "Not enough coin!";
    }

    static void ITweenSample()
    {
        Make("move_sample").AddComponent<MoveSample>().gameObject.AddComponent<Renderer>();
        Make("rotate_sample", null, 0, 5).AddComponent<RotateSample>().gameObject.AddComponent<Renderer>();
        Make("info").AddComponent<SampleInfo>();
    }
}

public static class Program
{
    const string usage = "commands: click NAME, tap X Y, drag X1 Y1 X2 Y2, key NAME, wait SECONDS, pause, resume, look";

    /// <summary>
    /// One frame runs before any input, so the first scene's scripts have had Start and Update.
    /// </summary>
    public static void Main(string[] args)
    {
        Scenes.Register();
        Player.Load(args.Length > 0 ? args[0] : "menu_scene");
        Player.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // A bad number, a missing argument or an unknown key name prints the usage and the
            // loop goes on; other exceptions end the program.
            try { Command(line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Console.WriteLine(usage); }
        }
    }

    public static void Command(string line)
    {
        // Empty entries are dropped so repeated spaces don't shift the arguments; a blank line
        // returns at case null without a frame.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var scene = Player.scene;
        float At(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case null: return;
            case "click":
                // The rest of the line, rejoined with single spaces, is the name: click back to
                // main finds an object named back to main.
                var name = string.Join(" ", words.Skip(1));
                var item = Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => i.gameObject.name == name);
                // Otherwise the name is taken as a GUILayout button label. ClickGui runs its own
                // frame, so this command advances at least two frames.
                if (item == null) Player.ClickGui(name);
                else item.SimulateClick();
                break;
            case "tap":
                // The press and release land on the same point in two frames, so swipe_detector
                // sees no movement and sends only OnSwipeComplete.
                Player.Press(At(1), At(2));
                Player.Release(At(1), At(2));
                break;
            case "drag":
                // With drag 0 0 5 1, dx 5 beats dy 1 and reaches min_distance 3, so swipe_detector
                // sends OnSwipeRight.
                Player.Press(At(1), At(2));
                Player.Release(At(3), At(4));
                break;
            case "key": Player.Key(Enum.Parse<KeyCode>(words[1])); break;
            case "wait": Player.Wait(At(1)); break;
            case "pause":
            case "resume":
                Player.Pause(words[0] == "pause");
                break;
            case "look":
                Look();
                return;
            default:
                Console.WriteLine(usage);
                return;
        }
        // Each accepted command ends with one more frame, so whatever its input set off has a
        // frame to play out.
        Player.Frame();
        // A scene that has just loaded gets its first frame too.
        if (Player.scene != scene) Player.Frame();
    }

    static void Look()
    {
        Console.WriteLine("scene " + Player.scene);
        foreach (var shown in Object.FindObjectsOfType<Renderer>().Where(r => r.enabled))
        {
            var go = shown.gameObject;
            if (go.GetComponent<tk2dTextMesh>() is tk2dTextMesh mesh) Console.WriteLine($"text {go.name} {go.transform.position}: {mesh.text}");
            else if (go.GetComponent<tk2dSprite>() is tk2dSprite sprite) Console.WriteLine($"sprite {go.name} {sprite.spriteId} {go.transform.position}");
            else Console.WriteLine($"object {go.name} {go.transform.position} rotation {go.transform.eulerAngles}");
        }
        // Player.gui holds what OnGUI drew in the last frame, since Frame clears it before calling
        // OnGUI.
        foreach (var drawn in Player.gui) Console.WriteLine("gui " + drawn);
    }
}
