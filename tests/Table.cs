/*
 * Drives the real programs the way a player runs them: the room server in-process on a free
 * loopback port and one host process a player, fed typed lines, with `show` polled until the
 * screen shows what a test waits for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the room server in this process and each player as a dotnet host.dll process, writing lines
/// to its standard input and collecting its output lines as they arrive. Screen parses one block
/// printed between "== screen ==" and "== end ==" into buttons, hand groups, table rows and
/// prefixed values. Client gets a Screen by sending show and polling the collected output, and
/// WaitFor repeats that until a condition holds. Table joins clients one by one into a new room and
/// offers the setup steps tests run in order: SeatAll, Deal, Declare, PickupAndHide.
/// </summary>
public sealed class Screen
{
    public readonly List<string> Lines;

    public Screen(List<string> lines)
    {
        Lines = lines;
    }

    /// <summary>
    /// Returns the rest of every line that starts with prefix, in screen order; prefixes carry
    /// their trailing space, as in "Zhu: ".
    /// </summary>
    public IEnumerable<string> Values(string prefix)
    {
        return Lines.Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length));
    }

    public string Value(string prefix)
    {
        // Gives an empty string when no line matches, so callers can compare or split without a
        // null check.
        return Values(prefix).FirstOrDefault() ?? string.Empty;
    }

    public string[] Buttons { get { return Value("buttons: ").Split(' ', StringSplitOptions.RemoveEmptyEntries); } }

    public bool Shows(string button)
    {
        // Matches by exact name or by name plus a parenthesized suffix, so Shows("EnableAIButton")
        // is true for EnableAIButton(托管), while Shows("Move") does not match MoveLeftButton.
        return Buttons.Any(b => b == button || b.StartsWith(button + "("));
    }

    // The hand's rows and groups, split where the screen shows '|'.
    public List<List<string>> Groups
    {
        get { return Value("hand: ").Split('|', StringSplitOptions.RemoveEmptyEntries).Select(g => g.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList()).ToList(); }
    }

    /// <summary>
    /// Trims the ^ mark so cards compare by name; Groups keeps the mark.
    /// </summary>
    public List<string> Hand { get { return Groups.SelectMany(g => g).Select(c => c.TrimEnd('^')).ToList(); } }

    public string[] TableCards(string seat)
    {
        // Gives an empty array when the seat's row is empty or absent.
        return Value("table " + seat + ": ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Throws FormatException when no left line is shown, since Value then gives an empty string.
    /// </summary>
    public int Left { get { return int.Parse(Value("left: ")); } }

    public override string ToString()
    {
        return string.Join("\n", Lines);
    }
}

public sealed class Client : IDisposable
{
    public readonly string Name;
    private readonly Process process;
    private readonly List<string> output = new List<string>();
    private readonly List<string> errors = new List<string>();
    private bool disposed;

    public Client(string name, string server, string room)
    {
        Name = name;
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        // host.dll must sit beside the test assembly; ArgumentList passes each value as one
        // argument with no manual quoting.
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "host.dll"), "--name", name, "--server", server, "--room", room })
            start.ArgumentList.Add(arg);
        process = Process.Start(start);
        // The handlers run on other threads, so each list is locked; a null Data marks end of
        // stream and is stored as <exit>.
        process.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data ?? "<exit>"); };
        process.ErrorDataReceived += (sender, e) => { lock (errors) errors.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    /// <summary>
    /// A zero wait only checks, never blocks.
    /// </summary>
    public bool Exited { get { return process.WaitForExit(0); } }

    public string[] Output { get { lock (output) return output.ToArray(); } }

    public void Send(string line)
    {
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    public Screen Show()
    {
        int from;
        // Counting output before sending show means only a screen printed after this request is
        // taken, not an older one.
        lock (output)
            from = output.Count;
        Send("show");
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < 20)
        {
            lock (output)
            {
                int start = output.IndexOf("== screen ==", from);
                int end = start < 0 ? -1 : output.IndexOf("== end ==", start);
                // end > 0 means both markers were found; the block returned includes both marker
                // lines.
                if (end > 0)
                    return new Screen(output.GetRange(start, end - start + 1));
            }
            Thread.Sleep(30);
        }
        // After 20 s throws with all output and at most the last 20 error lines.
        lock (errors)
            throw new TimeoutException(Name + " showed no screen:\n" + string.Join("\n", Output.Concat(errors.Skip(errors.Count - 20))));
    }

    public Screen WaitFor(Func<Screen, bool> condition, int seconds = 30)
    {
        Stopwatch clock = Stopwatch.StartNew();
        Screen screen = Show();
        // The deadline is checked only after a failed condition, so a first screen that matches
        // returns at once.
        while (!condition(screen))
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException(Name + " waited " + seconds + " s; last screen:\n" + screen);
            Thread.Sleep(150);
            screen = Show();
        }
        return screen;
    }

    // Waits a moment after a line so its effect has reached every client.
    public Screen Do(params string[] lines)
    {
        foreach (string line in lines)
            Send(line);
        // Returns the screen 400 ms later; with no lines it just pauses and shows.
        Thread.Sleep(400);
        return Show();
    }

    // A timed wait can return before the last output lines are read; the plain wait drains them.
    public bool WaitForExit(int seconds)
    {
        if (!process.WaitForExit(seconds * 1000))
            return false;
        process.WaitForExit();
        return true;
    }

    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;
        // Kill(true) also ends the host's child processes, and disposed makes a second call do
        // nothing.
        if (!process.HasExited)
            process.Kill(true);
        process.Dispose();
    }
}

public sealed class Table : IDisposable
{
    /// <summary>
    /// Seat i is Names[i], because clients join in this order.
    /// </summary>
    public static readonly string[] Names = { "alice", "bob", "carol", "dave" };
    /// <summary>
    /// Indexed by a card's suit number, with 0 for jokers.
    /// </summary>
    public static readonly string[] SuitNames = { "Joker", "Diamond", "Heart", "Club", "Spade" };

    /// <summary>
    /// Address reads the port back from Server.Port instead of using the 0 passed here.
    /// </summary>
    public readonly RoomServer Server = new RoomServer(0);
    public readonly List<Client> Clients = new List<Client>();
    /// <summary>
    /// A new room name per Table keeps each Table's players in their own room.
    /// </summary>
    private readonly string room = Guid.NewGuid().ToString("N");

    public Table(int players = 4)
    {
        foreach (string name in Names.Take(players))
            Join(name);
    }

    public Client this[int seat] { get { return Clients[seat]; } }

    public string Address { get { return "127.0.0.1:" + Server.Port; } }

    // Joins in turn, so alice is the room's first player and its master client.
    public Client Join(string name)
    {
        Client client = new Client(name, Address, room);
        Clients.Add(client);
        // Waiting for the join message before the next client starts fixes the join order.
        client.WaitFor(s => s.Values("MessageText: ").Contains(name + "OnJoinedRoom"));
        return client;
    }

    public void SeatAll()
    {
        // Client i clicks Seat_i, so seats match Clients indices and this[i].
        for (int i = 0; i < Clients.Count; i++)
            Clients[i].Send("click Seat_" + i);
        this[0].WaitFor(s => s.Shows("DistruibuteCardButton"));
    }

    public void Deal()
    {
        this[0].Send("press DistruibuteCardButton");
        foreach (Client client in Clients)
            client.WaitFor(s => s.Hand.Count == 25, 60);
        // Ends only once alice's status reads PickingupDi, so Declare runs after the deal.
        this[0].WaitFor(s => s.Value("player alice: ") == "PickingupDi");
    }

    // The first player holding a card of the level declares it; returns that card.
    public string Declare(int level = 2)
    {
        foreach (Client client in Clients)
        {
            // Suit > 0 skips jokers.
            string card = client.Show().Hand.FirstOrDefault(c => Rank(c) == level && Suit(c) > 0);
            if (card == null)
                continue;
            client.Send("click " + card);
            client.WaitFor(s => s.Shows("YaZhuButton"), 5);
            client.Send("press YaZhuButton");
            foreach (Client other in Clients)
                other.WaitFor(s => s.Value("Zhu: ") == "Zhu: " + SuitNames[Suit(card)] + " , " + level);
            return card;
        }
        throw new InvalidOperationException("nobody holds a card of rank " + level);
    }

    public void PickupAndHide(int master = 0)
    {
        this[master].WaitFor(s => s.Shows("PickupDiButton"));
        this[master].Send("press PickupDiButton");
        Screen screen = this[master].WaitFor(s => s.Hand.Count == 33);
        // Hides the first eight cards with no ^ mark, in screen order.
        foreach (string card in screen.Groups.SelectMany(g => g).Where(c => !c.EndsWith("^")).Take(8))
            this[master].Send("click " + card);
        this[master].WaitFor(s => s.Shows("HideCardsButton"));
        this[master].Send("press HideCardsButton");
        foreach (Client client in Clients)
            client.WaitFor(s => s.Hand.Count == 25 && s.Shows("EnableAIButton"));
    }

    public void ReadyToPlay()
    {
        SeatAll();
        Deal();
        Declare();
        PickupAndHide();
    }

    public static int Suit(string card)
    {
        // Card text is suit_rank; the ^ mark is trimmed first, so "3_12^" gives 3.
        return int.Parse(card.TrimEnd('^').Split('_')[0]);
    }

    public static int Rank(string card)
    {
        // "3_12" gives 12.
        return int.Parse(card.Split('_')[1]);
    }

    // The suit a card plays in: 5 for trumps (jokers, the level, the trump suit).
    public static int PlaySuit(string card, Screen screen)
    {
        // "Zhu: Heart , 2" splits into the suit name and the level; a name missing from SuitNames
        // gives -1, which no card's suit equals.
        string[] zhu = screen.Value("Zhu: ").Substring("Zhu: ".Length).Split(" , ");
        int trumpSuit = Array.IndexOf(SuitNames, zhu[0]);
        int level = int.Parse(zhu[1]);
        // With "Zhu: Heart , 2", a card of suit 0, 3_2 and 2_9 all give 5, while 3_9 gives 3.
        return Suit(card) == 0 || Rank(card) == level || Suit(card) == trumpSuit ? 5 : Suit(card);
    }

    public void Dispose()
    {
        // Clients are stopped before the server.
        foreach (Client client in Clients)
            client.Dispose();
        Server.Dispose();
    }
}
