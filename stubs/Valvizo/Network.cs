// Stand-in for the game server's network client (Valvizo): a line protocol over TCP to the relay
// server stand-in (stubs/RelayServer) at Host, on a fixed port. What arrives is queued on a
// reader thread and raised as events by Update(), on the game's thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Valvizo.Messages
{
    public class P2PMessage
    {
        public string message;
    }
}

namespace Valvizo
{
    public class Lobby
    {
        public string Master;
    }

    public static class Network
    {
        public const int Port = 47310;
        public static string Host = "127.0.0.1";
        public static float RefreshRate = 0.1f;
        public static float NextRelayUpdate;
        public static float Ping { get; private set; }
        public static string Username { get; private set; }
        public static bool IsConnected { get { return client != null && client.Connected; } }
        public static bool IsInLobby { get; private set; }
        public static Lobby CurrentLobby { get; private set; } = new Lobby();

        public static event Action OnLoginSuccess;
        public static event Action<string> OnLoginFailed;
        public static event Action<bool> OnLobbyJoined;
        public static event Action<string> OnPlayerConnected;
        public static event Action<string> OnPlayerDisconnected;
        public static event Action<Messages.P2PMessage> OnRelayMessage;
        public static event Action OnLogout;

        static TcpClient client;
        static StreamWriter writer;
        static readonly ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();
        static DateTime loginSent;

        public static void Initialize(MonoBehaviour host) { }

        public static void Login(string name)
        {
            Username = name;
            try
            {
                if (!IsConnected)
                {
                    client = new TcpClient();
                    client.Connect(Host, Port);
                    writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    var reader = new StreamReader(client.GetStream());
                    new Thread(() => Read(reader)) { IsBackground = true }.Start();
                }
                loginSent = DateTime.Now;
                Send("LOGIN " + name);
            }
            catch (Exception e)
            {
                client = null;
                inbox.Enqueue("LOGIN_FAILED " + e.Message);
            }
        }

        static void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null) inbox.Enqueue(line);
            }
            catch (IOException) { }
            inbox.Enqueue("CLOSED");
        }

        static void Send(string line)
        {
            try { writer?.WriteLine(line); }
            catch (IOException) { }
        }

        public static void Play() { Send("PLAY"); }
        public static void Logout() { Send("LOGOUT"); }
        public static void SendMessage(string to, string json) { Send("MSG " + to + "\t" + json); }

        /// <summary>Raises the events for what has arrived.</summary>
        public static void Update()
        {
            while (inbox.TryDequeue(out string line))
            {
                int space = line.IndexOf(' ');
                string word = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1);
                switch (word)
                {
                    case "LOGIN_OK":
                        Ping = (float)(DateTime.Now - loginSent).TotalSeconds;
                        OnLoginSuccess?.Invoke();
                        break;
                    case "LOGIN_FAILED": OnLoginFailed?.Invoke(rest); break;
                    case "LOBBY":
                        IsInLobby = true;
                        CurrentLobby = new Lobby { Master = rest };
                        OnLobbyJoined?.Invoke(true);
                        break;
                    case "CONNECTED": OnPlayerConnected?.Invoke(rest); break;
                    case "DISCONNECTED":
                        IsInLobby = false;
                        OnPlayerDisconnected?.Invoke(rest);
                        break;
                    case "MSG":
                        int tab = rest.IndexOf('\t');
                        OnRelayMessage?.Invoke(new Messages.P2PMessage { message = rest.Substring(tab + 1) });
                        break;
                    case "LOGGED_OUT":
                        IsInLobby = false;
                        OnLogout?.Invoke();
                        break;
                    case "CLOSED":
                        IsInLobby = false;
                        client = null;
                        break;
                }
            }
        }
    }
}
