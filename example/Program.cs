/*
 * Runs the game headless from a script. It builds the scene, then loops forever, running one
 * engine frame per pass and acting between frames on text commands that a background thread reads
 * from standard input into a shared queue. Commands that play input over several frames push
 * per-frame actions onto inputFrames, and the loop plays one of them after each frame before it
 * takes another command. The wait command holds commands back until game time passes waitUntil.
 * Find and All resolve object paths for the commands, and Show with Describe print the live
 * hierarchy with a short tag per component.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host: builds the scene, runs frames in real time and carries out the commands typed on
/// standard input, one a line (see README.md).
/// </summary>
public static class Program
{
    /// <summary>
    /// Filled by the reader thread and drained by the frame loop; the blocking collection handles
    /// the hand-over between the two threads.
    /// </summary>
    static readonly BlockingCollection<string> commands = new BlockingCollection<string>();
    /// <summary>
    /// One action runs per frame, after Engine.Frame. While any remain, no new command is taken, so
    /// a multi-frame gesture finishes before the next line runs.
    /// </summary>
    static readonly Queue<Action> inputFrames = new Queue<Action>();
    /// <summary>
    /// Game time before which commands are held back; frames keep running in the meantime.
    /// </summary>
    static float waitUntil;

    public static int Main(string[] args)
    {
        // Invariant culture makes float.Parse in the commands and number formatting in Show use a
        // dot as the decimal separator, whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PlayerPrefs.Path = "PlayerPrefs.json";
        // The loop stops one short of the end, so a trailing --prefs with no value is ignored; if
        // the option is given twice, the last one wins.
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--prefs")
                PlayerPrefs.Path = args[i + 1];
        Application.projectPath = FindProject();
        Scene.Build();

        // Console.ReadLine blocks, so reading runs on its own thread and the frame loop never
        // stalls on input. A background thread does not keep the process alive after Main returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Add(line);
            // Marks the end of input, so IsCompleted turns true once the queue is drained.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (true)
        {
            // Exactly one frame runs on each pass, whatever else the pass does.
            Engine.Frame();
            if (inputFrames.Count > 0)
                inputFrames.Dequeue()();
            else if (Time.time >= waitUntil)
            {
                // TryTake without a timeout returns at once, so while no command is pending the
                // loop keeps running frames.
                if (commands.TryTake(out string line))
                {
                    try
                    {
                        // Run returns false only for quit.
                        if (!Run(line.Trim()))
                            break;
                    }
                    catch (Exception e)
                    {
                        // A failing command, such as a number that does not parse, is reported,
                        // and the loop goes on with the next line.
                        Console.WriteLine("Exception: " + e);
                    }
                }
                else if (commands.IsCompleted)
                    break;
            }
        }
        Console.Out.Flush();
        return 0;
    }

    /// <summary>The folder holding Assets/, from the program's folder or the working folder up.</summary>
    static string FindProject()
    {
        // Tries the executable's folder first, then the working folder, climbing each one to its
        // root. The first ancestor that contains Assets/StreamingAssets is used.
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets", "StreamingAssets")))
                    return d.FullName;
        // With no match, the working folder is used.
        return ".";
    }

    static bool Run(string line)
    {
        // Blank lines and lines starting with # are skipped without being echoed.
        if (line.Length == 0 || line.StartsWith("#"))
            return true;
        Console.WriteLine("> " + line);
        int space = line.IndexOf(' ');
        // Only the first space separates the command from its argument, so arguments may hold
        // spaces: for "type UsernameInput Bob", command is type and rest is "UsernameInput Bob".
        string command = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        GameObject target;
        switch (command)
        {
            case "quit":
                return false;
            case "wait":
                // For "wait 1.5" at Time.time 10, commands resume on the first pass where game
                // time has reached 11.5.
                waitUntil = Time.time + float.Parse(rest);
                break;
            case "key":
                // Key names match KeyCode ignoring case, so "key space" works. The empty action
                // makes sure one more frame runs before the next command is taken.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                inputFrames.Enqueue(() => { });
                break;
            case "swipe":
                // Any argument other than down swipes up. For "swipe down" the touch starts at y
                // 500, moves to 300 on the next frame, lifts on the frame after, and then one idle
                // frame follows.
                float dy = rest == "down" ? -200 : 200;
                Input.SetTouch(new Vector2(960, 500));
                inputFrames.Enqueue(() => Input.SetTouch(new Vector2(960, 500 + dy)));
                inputFrames.Enqueue(() => Input.SetTouch(null));
                inputFrames.Enqueue(() => { });
                break;
            case "click":
                target = Find(rest);
                Button button = target?.GetComponent<Button>();
                // As with a real tap, the object must be active in the hierarchy and the button
                // interactable. The listeners are then invoked directly, not through the event
                // system.
                if (button == null || !target.activeInHierarchy || !button.interactable)
                    Console.WriteLine("Cannot click " + rest);
                else
                    button.onClick.Invoke();
                break;
            case "toggle":
                Toggle toggle = Find(rest)?.GetComponent<Toggle>();
                // isActiveAndEnabled covers both the object's place in the hierarchy and the
                // component itself.
                if (toggle == null || !toggle.isActiveAndEnabled)
                    Console.WriteLine("Cannot toggle " + rest);
                else
                    toggle.isOn = !toggle.isOn;
                break;
            case "type":
                // The first word is the path and everything after it is the text, spaces included.
                // With no text, the field is cleared.
                int gap = rest.IndexOf(' ');
                InputField field = Find(gap < 0 ? rest : rest.Substring(0, gap))?.GetComponent<InputField>();
                if (field == null || !field.isActiveAndEnabled || !field.interactable)
                    Console.WriteLine("Cannot type in " + rest);
                else
                    field.text = gap < 0 ? "" : rest.Substring(gap + 1);
                break;
            case "drag":
                // Splits at the last space, so the path may contain spaces and the final word is
                // the horizontal delta: "drag DealerView -500" moves the content 500 units left.
                int cut = rest.LastIndexOf(' ');
                target = Find(rest.Substring(0, cut));
                ScrollRect view = target?.GetComponent<ScrollRect>();
                if (view == null || !target.activeInHierarchy)
                {
                    Console.WriteLine("Cannot drag " + rest);
                    break;
                }
                // Only x is set, so every drag is horizontal.
                var data = new PointerEventData(EventSystem.current) { delta = new Vector2(float.Parse(rest.Substring(cut + 1)), 0) };
                Input.SetMouseButton(true);
                // Begin-drag handlers run now. The content moves on the next frame, end-drag
                // handlers run on the frame after with the mouse button released, and then one
                // idle frame follows.
                foreach (IBeginDragHandler h in target.GetComponents<IBeginDragHandler>())
                    h.OnBeginDrag(data);
                inputFrames.Enqueue(() => view.content.anchoredPosition += data.delta);
                inputFrames.Enqueue(() =>
                {
                    Input.SetMouseButton(false);
                    foreach (IEndDragHandler h in target.GetComponents<IEndDragHandler>())
                        h.OnEndDrag(data);
                });
                inputFrames.Enqueue(() => { });
                break;
            case "show":
                var text = new StringBuilder();
                // With no argument, every root is listed, followed by the banner state.
                if (rest.Length == 0)
                {
                    foreach (GameObject root in Engine.Roots)
                        Show(root, 0, text);
                    text.AppendLine("Banner: " + (UnityEngine.Advertisements.Advertisement.Banner.isShown ? "shown" : "hidden"));
                }
                else if ((target = Find(rest)) != null)
                    Show(target, 0, text);
                else
                    text.AppendLine("Not found: " + rest);
                // The output is gathered first and written in one call.
                Console.Write(text);
                break;
            default:
                Console.WriteLine("Unknown command: " + line);
                break;
        }
        return true;
    }

    static IEnumerable<GameObject> All(GameObject go)
    {
        // Depth-first pre-order walk. It includes inactive objects, since enumerating a Transform
        // yields all of its children.
        yield return go;
        foreach (Transform child in go.transform)
            foreach (GameObject g in All(child.gameObject))
                yield return g;
    }

    /// <summary>
    /// A name anywhere in the scene (active objects first), then a path of child names; NAME[N]
    /// is the Nth child of that name, from 0.
    /// </summary>
    static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        // OrderBy is stable, so among same-named objects the active ones come first and scene
        // order breaks ties. For "Card/holder/cost", the first Card found is the start, and holder
        // and then cost are looked up as direct children.
        GameObject first = Engine.Roots.SelectMany(All).Where(g => g.name == parts[0]).OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault();
        Transform t = first?.transform;
        foreach (string part in parts.Skip(1))
        {
            // For "careerHolder/Race[2]", the index picks the third direct child named Race, or
            // null if there are fewer than three.
            int open = part.IndexOf('[');
            // Once a step finds nothing, t stays null for the remaining parts and the method
            // returns null.
            if (open < 0 || t == null)
                t = t?.Find(part);
            else
                t = t.Cast<Transform>().Where(c => c.name == part.Substring(0, open)).ElementAtOrDefault(int.Parse(part.Substring(open + 1).TrimEnd(']')));
        }
        return t?.gameObject;
    }

    static void Show(GameObject go, int depth, StringBuilder text)
    {
        // activeSelf is tested rather than activeInHierarchy, so a deactivated object and its
        // whole subtree are left out.
        if (!go.activeSelf)
            return;
        // Each level of depth indents by two spaces.
        text.Append(new string(' ', depth * 2)).Append(go.name);
        foreach (Component c in go.GetComponents<Component>())
            text.Append(Describe(c));
        text.AppendLine();
        foreach (Transform child in go.transform)
            Show(child.gameObject, depth + 1, text);
    }

    static string Describe(Component c)
    {
        switch (c)
        {
            // Default values, such as white colour, full fill or an enabled component, are left
            // out, so only departures from them are printed.
            case Text t: return " \"" + t.text + "\"" + (t.color.ToString() != "#FFFFFF" ? " " + t.color : "");
            // fill prints with up to two decimals: a fill of 0.333 prints as fill=0.33.
            case Image i: return " [image" + (i.sprite != null ? " " + i.sprite.name : "") + (i.fillAmount != 1 ? " fill=" + i.fillAmount.ToString("0.##") : "") + (i.color.ToString() != "#FFFFFF" ? " " + i.color : "") + (i.enabled ? "" : " off") + "]";
            case Button b: return " [button" + (b.interactable ? "" : " disabled") + "]";
            case Toggle t: return t.isOn ? " [on]" : " [off]";
            case InputField f: return " [input \"" + f.text + "\"" + (f.interactable ? "" : " locked") + "]";
            case Animator a: return a.state.Length > 0 ? " [animator " + a.state + "]" : "";
            case AudioSource a: return " [audio" + (a.clip != null ? " " + a.clip.name : "") + " volume=" + a.volume + (a.enabled ? "" : " off") + "]";
            case ParticleSystem p: return p.isPlaying ? " [particles playing]" : "";
            case SpriteRenderer s: return s.sprite != null ? " [sprite " + s.sprite.name + "]" : "";
            // A car with no data prints nothing. Speed and x print with one decimal and rpm is
            // rounded to a whole number.
            case GameCar g: return g.CData == null ? "" : " [car " + g.CData.Id + " gear=" + g.CurrentGear + " rpm=" + g.rpm.ToString("0") + " speed=" + g.speed.ToString("0.#") + " x=" + g.transform.localPosition.x.ToString("0.#") + (g.enabled ? "" : " off") + "]";
            // Rotation prints only when the z angle is nonzero.
            case RectTransform r: return r.rotation.eulerAngles.z != 0 ? " [rotation " + r.rotation.eulerAngles.z.ToString("0.#") + "]" : "";
            default: return "";
        }
    }
}
