// Stand-in for the game's server: a console program on loopback that signs players in by name,
// pairs two players who ask to play into a lobby (the first is master), and relays each message
// to the player it names. A player who logs out or drops is reported to the other as
// disconnected; logging out ends the lobby and matchmaking only, and the name stays until the
// player logs in again or quits. Line protocol: see stubs/Valvizo/Network.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class Player
{
    public string Name;
    public StreamWriter Writer;
    public Player Opponent;
    public void Send(string line) { try { Writer.WriteLine(line); } catch (IOException) { } catch (ObjectDisposedException) { } }
}

static class RelayServer
{
    static readonly object gate = new object();
    static readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    static readonly List<Player> queue = new List<Player>();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 47310;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Relay server listening on " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var player = new Player { Writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" } };
        var reader = new StreamReader(stream);
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
                lock (gate) Handle(player, line);
        }
        catch (IOException) { }
        lock (gate)
        {
            Leave(player);
            if (player.Name != null && players.TryGetValue(player.Name, out Player p) && p == player) players.Remove(player.Name);
        }
        client.Close();
    }

    static void Handle(Player player, string line)
    {
        int space = line.IndexOf(' ');
        string word = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1);
        switch (word)
        {
            case "LOGIN":
                if (players.TryGetValue(rest, out Player other) && other != player)
                {
                    player.Send("LOGIN_FAILED Name in use: " + rest);
                    return;
                }
                Leave(player);
                if (player.Name != null) players.Remove(player.Name);
                player.Name = rest;
                players[rest] = player;
                Console.WriteLine("Login " + rest);
                player.Send("LOGIN_OK");
                break;
            case "PLAY":
                if (player.Name == null || queue.Contains(player) || player.Opponent != null) return;
                queue.Add(player);
                if (queue.Count < 2) return;
                Player master = queue[0], second = queue[1];
                queue.RemoveRange(0, 2);
                master.Opponent = second;
                second.Opponent = master;
                Console.WriteLine("Lobby " + master.Name + " - " + second.Name);
                foreach (Player p in new[] { master, second })
                {
                    p.Send("LOBBY " + master.Name);
                    p.Send("CONNECTED " + master.Name);
                    p.Send("CONNECTED " + second.Name);
                }
                break;
            case "LOGOUT":
                Leave(player);
                player.Send("LOGGED_OUT");
                break;
            case "MSG":
                int tab = rest.IndexOf('\t');
                if (tab > 0 && player.Name != null && players.TryGetValue(rest.Substring(0, tab), out Player to))
                    to.Send("MSG " + player.Name + "\t" + rest.Substring(tab + 1));
                break;
        }
    }

    /// <summary>Ends the player's matchmaking and lobby, telling the opponent.</summary>
    static void Leave(Player player)
    {
        queue.Remove(player);
        if (player.Opponent == null) return;
        player.Opponent.Send("DISCONNECTED " + player.Name);
        player.Opponent.Opponent = null;
        player.Opponent = null;
    }
}
