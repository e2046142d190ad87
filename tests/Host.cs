using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Runs the built example program as a user starts it: a fresh process with its own save and a
/// command script on standard input; returns what it printed.
/// </summary>
public static class Host
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "Game.slnx")))
            d = d.Parent;
        return d.FullName;
    }

    static string Build(string project, string dll)
    {
        string config = AppContext.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
        return Path.Combine(Root, project, "bin", config, "net10.0", dll);
    }

    /// <summary>A save holding a player with the starting car, 1000 coins and 25 gems, as the game writes it.</summary>
    public static string Save(Action<UserData> setup = null, Dictionary<string, object> prefs = null)
    {
        string file = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
        prefs = prefs ?? new Dictionary<string, object>();
        if (setup != null)
        {
            var user = new UserData { Version = UserData.ReqVersion };
            user.CarList.Add(new UserData.Car("D1.5 A/T"));
            user.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Gold).Amount = 1000;
            user.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Diamond).Amount = 25;
            setup(user);
            prefs["uData"] = JsonUtility.ToJson(user);
        }
        File.WriteAllText(file, JsonConvert.SerializeObject(prefs));
        return file;
    }

    /// <summary>Saved prefs for a drawn challenge pair whose day is not over.</summary>
    public static Dictionary<string, object> Pair(Challenges.Challenge first, Challenges.Challenge second)
    {
        return new Dictionary<string, object>
        {
            { "challenge0", JsonUtility.ToJson(first) },
            { "challenge1", JsonUtility.ToJson(second) },
            { "lastdate", DateTime.Now.AddHours(20).ToString(System.Globalization.CultureInfo.InvariantCulture) },
        };
    }

    /// <summary>A save whose current car is the fastest one, so shifting in time wins against a low-level car.</summary>
    public static string FastCar(Action<UserData> setup = null, Dictionary<string, object> prefs = null)
    {
        return Save(u =>
        {
            u.CarList.Add(new UserData.Car("J4.0 U/A"));
            u.CurrentCar = 1;
            setup?.Invoke(u);
        }, prefs);
    }

    public static UserData Load(string prefsFile)
    {
        var prefs = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(prefsFile));
        return JsonUtility.FromJson<UserData>((string)prefs["uData"]);
    }

    public static string Pref(string prefsFile, string key)
    {
        var prefs = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(prefsFile));
        return prefs.TryGetValue(key, out object v) ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    public static int Amount(this UserData user, UserData.CurrencyTypes type)
    {
        return user.Currencies.Find(x => x.Type == type).Amount;
    }

    public static Process Start(string project, string dll, string arguments, IDictionary<string, string> env = null)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Build(project, dll) + "\" " + arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            WorkingDirectory = Root,
        };
        info.Environment.Remove("FB_USER_ID");
        info.Environment.Remove("FB_USER_NAME");
        foreach (var pair in env ?? new Dictionary<string, string>())
            info.Environment[pair.Key] = pair.Value;
        return Process.Start(info);
    }

    /// <summary>Starts the example program with the script on standard input.</summary>
    public static Func<string> Begin(string prefsFile, string script, IDictionary<string, string> env = null)
    {
        Process p = Start("example", "Example.dll", "--prefs \"" + prefsFile + "\"", env);
        var output = p.StandardOutput.ReadToEndAsync();
        p.StandardInput.Write(script.Replace("\n        ", "\n").Trim() + "\nquit\n");
        p.StandardInput.Close();
        return () =>
        {
            if (!p.WaitForExit(300000))
                p.Kill(true);
            return output.Result;
        };
    }

    public static string Run(string prefsFile, string script, IDictionary<string, string> env = null)
    {
        return Begin(prefsFile, script, env)();
    }

    /// <summary>How many printed lines start with the text, after their indentation.</summary>
    public static int Count(string output, string start)
    {
        return output.Split('\n').Count(l => l.Trim().StartsWith(start));
    }

    /// <summary>What `show PATH` printed for that object's own line.</summary>
    public static string Line(string output, string name)
    {
        return output.Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith(name + " ") || l == name);
    }

    /// <summary>
    /// A quick race script: click QuickGame, shift into first gear during the countdown, then up
    /// at each of the given seconds after the click, then wait for the results.
    /// </summary>
    public static string Race(params double[] shifts)
    {
        var script = "wait 4\nclick QuickGame\nswipe up\n";
        double at = 0.05;
        foreach (double s in shifts)
        {
            script += "wait " + (s - at).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "\nswipe up\n";
            at = s + 0.05;
        }
        return script + "wait 11.5\n";
    }

    /// <summary>Shift times for the fastest car from the click on QuickGame: each at the red line.</summary>
    public static readonly double[] FastShifts = { 4.57, 5.9, 7.25, 9.27 };
}
