/*
 * The host: the short start that does the Unity engine's part for the game's scripts. It connects
 * to the room server, builds the game scene, runs one frame so every Start has run, joins the room
 * and then runs about 60 frames a second, handling one typed line a frame:
 *   click NAME, press NAME, down NAME, up NAME, key K, gui LABEL, show, quit
 * It ends at quit, at the end of input, or when the game loads the menu level.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        string name = Option(args, "--name", "Player");
        string[] server = Option(args, "--server", "127.0.0.1:5055").Split(':');
        // Set before JoinRoom because JoinRoom copies playerName into the local player's name and
        // sends it to the server.
        PhotonNetwork.playerName = name;
        // Also creates the PhotonMono object whose PhotonHandler handles incoming messages; a
        // refused connection is only queued here and reported on a later frame.
        PhotonNetwork.ConnectToMaster(server[0], int.Parse(server[1]));
        Scene.Build();
        // Stops before any frame runs if the loaded level is already the menu level once the scene
        // is built.
        if (BackToMenu())
            return;
        Engine.RunFrame();
        // The server's reply is queued by the receive thread and handled only when PhotonHandler
        // dispatches the queue, so the room counts as joined from a later frame on.
        PhotonNetwork.JoinRoom(Option(args, "--room", "Room"));

        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on its own thread and frames keep running
        // while nothing is typed; as a background thread it does not keep the process alive after
        // Main returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            // End of input queues quit, so the loop ends after the lines already queued.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch frameClock = new Stopwatch();
        while (true)
        {
            frameClock.Restart();
            string line;
            bool show = false;
            // TryTake does not wait, so a frame runs with or without input and handles at most one
            // line; lines typed together are spread over the following frames.
            if (lines.TryTake(out line))
            {
                line = line.Trim();
                if (line == "quit")
                    return;
                // Show prints after the frame has run, so the printout includes what that frame
                // did; an empty line only lets a frame pass.
                show = line == "show";
                if (!show && line.Length > 0)
                    Handle(line);
            }
            Engine.RunFrame();
            if (show)
                Show();
            if (BackToMenu())
                return;
            // Pads each pass to 16 milliseconds: a pass that took 5 ms sleeps 11, one that took 20
            // ms does not sleep.
            int rest = 16 - (int)frameClock.ElapsedMilliseconds;
            if (rest > 0)
                Thread.Sleep(rest);
        }
    }

    private static string Option(string[] args, string option, string defaultValue)
    {
        // A flag given last, as in "--name" alone, has no value after it and gives the default.
        int index = Array.IndexOf(args, option);
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : defaultValue;
    }

    private static bool BackToMenu()
    {
        if (Engine.LoadedLevel != WorkerMenu.SceneNameMenu)
            return false;
        Console.WriteLine("back to the menu (" + WorkerMenu.SceneNameMenu + ")");
        return true;
    }

    // Turns a typed line into a click, a button press, a pointer event, a key or a GUI click.
    private static void Handle(string line)
    {
        // Splits at the first space only: "gui Start Game" gives command "gui" and argument "Start
        // Game", and a bare "click" gives an empty argument.
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        GameObject target = GameObject.Find(argument);
        switch (command)
        {
            case "click":
                Collider collider = target == null ? null : target.GetComponent<Collider>();
                // Only an enabled Collider counts, so a seat whose BoxCollider is off, which Show
                // lists as not free, gives an error instead of OnMouseDown.
                if (collider == null || !collider.enabled)
                    Console.WriteLine("error: nothing to click named " + argument);
                else
                    target.SendMessage("OnMouseDown");
                break;
            case "press":
                Button button = target == null ? null : target.GetComponent<Button>();
                if (button == null)
                    Console.WriteLine("error: no button named " + argument);
                else
                    button.onClick.Invoke();
                break;
            case "down":
            case "up":
                EventTrigger trigger = target == null ? null : target.GetComponent<EventTrigger>();
                if (trigger == null)
                {
                    Console.WriteLine("error: no pointer target named " + argument);
                    break;
                }
                EventTriggerType type = command == "down" ? EventTriggerType.PointerDown : EventTriggerType.PointerUp;
                // Only entries for the matching pointer event run; ToList copies them first, so a
                // callback that changes the trigger's entries does not disturb the loop.
                foreach (EventTrigger.Entry entry in trigger.delegates.Where(e => e.eventID == type).ToList())
                    entry.callback.Invoke(new BaseEventData());
                break;
            case "key":
                KeyCode key;
                // Enum.TryParse is case-sensitive here, so "key Space" parses and "key space" does
                // not; a numeric string also parses, to the KeyCode of that value.
                if (Enum.TryParse(argument, out key))
                    Engine.PressKey(key);
                else
                    Console.WriteLine("error: no key named " + argument);
                break;
            case "gui":
                if (Engine.GuiButtons.Contains(argument))
                    Engine.ClickGui(argument);
                else
                    Console.WriteLine("error: no GUI button named " + argument);
                break;
            default:
                Console.WriteLine("error: unknown command " + command);
                break;
        }
    }

    // Prints the screen as text, between "== screen ==" and "== end ==".
    private static void Show()
    {
        List<string> screen = new List<string> { "== screen ==" };
        foreach (string name in Scene.TextNames)
        {
            GameObject textObject = GameObject.Find(name);
            // A name with no object adds nothing; text is printed one row per line with empty
            // lines dropped, each row prefixed by the object name.
            string text = textObject == null ? string.Empty : textObject.GetComponent<Text>().text;
            foreach (string textLine in text.Split('\n').Where(l => l.Length > 0))
                screen.Add(name + ": " + textLine);
        }
        List<string> buttons = new List<string>();
        foreach (string name in Scene.ButtonNames.Where(n => GameObject.Find(n) != null))
            buttons.Add(name == "EnableAIButton" ? name + "(" + GameObject.Find(name).GetComponentInChildren<Text>().text + ")" : name);
        screen.Add("buttons: " + string.Join(" ", buttons));
        screen.AddRange(Engine.GuiButtons.Select(b => "gui: " + b));
        screen.AddRange(Engine.GuiLabels.Select(l => "label: " + l));
        // A seat counts as free while its BoxCollider is enabled, the same test the click command
        // uses.
        screen.Add("free: " + string.Join(" ", Scene.Seats.Where(s => s.GetComponent<BoxCollider>().enabled).Select(s => s.name)));

        foreach (TextMesh avatar in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            screen.Add("seat " + NearestSeat(avatar.transform.position).name + ": " + avatar.text);
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
            screen.Add("player " + player.name + ": " + player.GetGameState());
        if (Scene.TurnIndicator.activeSelf)
            screen.Add("turn: " + NearestSeat(Scene.TurnIndicator.transform.position).name);

        // Uses the first Player object found and prints no hand until its CardsInHand is set.
        Player hand = UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault();
        if (hand != null && hand.CardsInHand != null)
            screen.Add("hand: " + HandText(hand));
        int playCard = LayerMask.NameToLayer("PlayCard");
        // Cards on the PlayCard layer are grouped by nearest seat, one row per seat in seat-name
        // order, with card names sorted.
        foreach (IGrouping<GameObject, CardMono> seatCards in UnityEngine.Object.FindObjectsOfType<CardMono>()
            .Where(c => c.gameObject.layer == playCard).GroupBy(c => NearestSeat(c.transform.position)).OrderBy(g => g.Key.name))
        {
            screen.Add("table " + seatCards.Key.name + ": " + string.Join(" ", seatCards.Select(c => c.name).OrderBy(n => n)));
        }
        if (SingletonMonoBehaviour<DataManager>.Exists && DataManager.Instance.allCards != null)
            screen.Add("left: " + DataManager.Instance.CardsLeftInplayNum);
        screen.Add("== end ==");
        Console.WriteLine(string.Join("\n", screen));
    }

    // The hand in on-screen order: rows from the lowest up, each left to right; a gap of an empty
    // slot or a new row shows as '|', and a raised card ends with '^'.
    private static string HandText(Player hand)
    {
        Transform seat = hand.CurrentSeat;
        List<CardMono> cards = hand.CardsInHand.SelectMany(list => list)
            .Select(card => card.CardTransform.GetComponent<CardMono>()).ToList();
        // A raised card counts 3 units lower so it stays in its row: one at y 13.4 gives 10.4,
        // rounded to 10, like an unraised neighbour at 10.2.
        Func<CardMono, float> row = c => (float)Math.Round(c.transform.position.y - (c.isUp ? 3 : 0));
        // Distance along the seat's right direction, so cards sort left to right as seen from that
        // seat.
        Func<CardMono, float> across = c => Vector3Dot(c.transform.position - seat.position, seat.right);
        List<string> words = new List<string>();
        CardMono previous = null;
        foreach (CardMono card in cards.OrderBy(row).ThenBy(across))
        {
            // A step of more than 6 units marks an empty slot: cards A, B and C at across 0, 5 and
            // 14 give "A B | C".
            if (previous != null && (row(previous) != row(card) || across(card) - across(previous) > 6))
                words.Add("|");
            words.Add(card.name + (card.isUp ? "^" : string.Empty));
            previous = card;
        }
        return string.Join(" ", words);
    }

    private static float Vector3Dot(Vector3 a, Vector3 b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    private static GameObject NearestSeat(Vector3 position)
    {
        // On a tie OrderBy keeps the seat order, so the seat with the lower index wins.
        return Scene.Seats.OrderBy(s => Vector3.Distance(s.transform.position, position)).First();
    }
}
