/*
 * Turns typed command lines into the UI and camera actions a player would perform, then advances
 * the engine. Execute splits a line into words and finds the named object through Target for
 * click, type, hover and leave. It calls EngineHost.SetInput for orbit and zoom, or
 * Scenes.LoadWorld for world. It then runs one frame of FrameTime, so the effect is processed
 * before the next line is read. Wait instead runs frames at real elapsed intervals, and Show
 * prints each active object as one line through Describe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The typed commands of the start: what a player's mouse and keyboard would do, then one frame.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Sixty frames a second; every accepted command other than wait advances the engine by exactly
    /// this step, about 0.0167 seconds.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    /// <summary>
    /// Runs one command line and returns what it prints; null for quit.
    /// </summary>
    public static string Execute(string line)
    {
        // Runs of spaces collapse, so "click  Play" gives the words click and Play; a blank line
        // gives no words, and FirstOrDefault then yields null.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string output = "";
        switch (words.FirstOrDefault())
        {
            // An empty line prints nothing and, unlike the other commands, runs no frame.
            case null:
                return "";
            case "quit":
                return null;
            // Wait runs its own frames, so it returns before the shared frame at the end.
            case "wait":
                Wait(Number(words[1]));
                return "";
            case "click":
                // Target gives null when no active object has the name, and the null-conditional
                // then skips GetComponent, so a missing object prints the same message as an
                // object without a Button.
                Button button = Target(words)?.GetComponent<Button>();
                if (button == null)
                {
                    output = "No active button " + string.Join(" ", words.Skip(1)) + "\n";
                }
                else if (!button.interactable)
                {
                    output = button.name + " is not interactable\n";
                }
                else
                {
                    // Invokes the listeners directly, as a click would, without passing through
                    // the event system.
                    button.onClick.Invoke();
                }
                break;
            case "type":
                // Matched on the raw line rather than the split words, so the typed text keeps its
                // spaces; the field name is one word and one following space is consumed, so "type
                // FirstName  Ann" sets " Ann".
                Match typed = Regex.Match(line, @"^\s*type\s+(\S+) ?(.*)$");
                InputField field = Target(new[] { "type", typed.Groups[1].Value })?.GetComponent<InputField>();
                if (field == null)
                {
                    output = "No active input field " + typed.Groups[1].Value + "\n";
                }
                else
                {
                    // With nothing after the field name the field becomes empty.
                    field.text = typed.Groups[2].Value;
                }
                break;
            case "hover":
                // An unknown name yields an empty array, so hovering a missing object prints
                // nothing; each enter handler gets a fresh event with no pointer data.
                foreach (IPointerEnterHandler handler in Target(words)?.GetComponents<IPointerEnterHandler>() ?? new IPointerEnterHandler[0])
                {
                    handler.OnPointerEnter(new PointerEventData());
                }
                break;
            case "leave":
                foreach (IPointerExitHandler handler in Target(words)?.GetComponents<IPointerExitHandler>() ?? new IPointerExitHandler[0])
                {
                    handler.OnPointerExit(new PointerEventData());
                }
                break;
            case "orbit":
                // Orbit passes true with its two numbers and zero last; zoom passes false with
                // zeros and its one number last.
                EngineHost.SetInput(true, Number(words[1]), Number(words[2]), 0f);
                break;
            case "zoom":
                EngineHost.SetInput(false, 0f, 0f, Number(words[1]));
                break;
            case "world":
                // The zone id is parsed as an integer with the current culture, unlike the floats
                // read through Number.
                Scenes.LoadWorld(int.Parse(words[1]));
                break;
            case "show":
                // The listing is taken before this command's frame, so it shows the state left by
                // the previous frame.
                output = Show();
                break;
            // An unknown command echoes its first word and runs no frame.
            default:
                return "Unknown command: " + words[0] + "\n";
        }
        // Runs after every accepted command except wait, so the command's effects are processed
        // before the output is returned.
        EngineHost.RunFrame(FrameTime);
        return output;
    }

    /// <summary>
    /// Frames in real time for that long.
    /// </summary>
    static void Wait(float seconds)
    {
        // Each frame receives the real time since the previous one, so the deltas add up to the
        // elapsed time; the check comes before the 10 ms sleep, so the last frame can overshoot by
        // about one sleep, and "wait 0" runs no frame.
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            Thread.Sleep(10);
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.RunFrame((float)(now - last));
            last = now;
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any machine locale.
    /// </summary>
    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The N-th (default first) active object named by the words after the command; a name may
    /// hold spaces.
    /// </summary>
    static GameObject Target(string[] words)
    {
        // A trailing number picks the N-th match counting from 1: "click Close 2" names Close and
        // takes the second; with only one word after the command, that word is always the name, so
        // "click 2" looks for an object named 2.
        int index = 1;
        int nameLength = words.Length - 1;
        if (words.Length > 2 && int.TryParse(words[words.Length - 1], out index))
        {
            nameLength--;
        }
        else
        {
            // TryParse sets index to 0 when it fails, so the default of 1 is restored here.
            index = 1;
        }
        string name = string.Join(" ", words.Skip(1).Take(nameLength));
        // ElementAtOrDefault gives null for an index past the matches or below 1.
        return EngineHost.ActiveObjects().Where(gameObject => gameObject.name == name).ElementAtOrDefault(index - 1);
    }

    /// <summary>
    /// Every active object, one a line: its path, its world position and rotation where not zero,
    /// and what its components hold.
    /// </summary>
    public static string Show()
    {
        StringBuilder text = new StringBuilder();
        foreach (GameObject gameObject in EngineHost.ActiveObjects())
        {
            Transform transform = gameObject.transform;
            string path = gameObject.name;
            // Prefixes ancestor names up to the root, giving for example
            // LobbyStuff/Templates/SelectionButton.
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            List<string> parts = new List<string> { path };
            // Vector3.Equals compares exactly, so even a tiny nonzero offset is printed.
            if (!transform.position.Equals(Vector3.zero))
            {
                parts.Add("at " + transform.position);
            }
            if (!transform.eulerAngles.Equals(Vector3.zero))
            {
                parts.Add("turned " + transform.eulerAngles);
            }
            // Components keep their GetComponents order; those that Describe maps to null are
            // dropped, and the parts are joined by two spaces.
            parts.AddRange(gameObject.GetComponents<Component>().Select(Describe).Where(part => part != null));
            text.AppendLine(string.Join("  ", parts));
        }
        return text.ToString();
    }

    /// <summary>
    /// The first matching case wins, so RectTransform must come before Transform, which returns
    /// null to hide plain transforms; any other component prints its type name, such as
    /// LobbyManager.
    /// </summary>
    static string Describe(Component component)
    {
        switch (component)
        {
            case Text label:
                // Newlines are escaped so each object stays on one line of Show.
                return "text \"" + label.text?.Replace("\n", "\\n") + "\"";
            case InputField field:
                return "input \"" + field.text + "\"";
            case Button button:
                return button.interactable ? "button" : "button (not interactable)";
            case Image image:
                return string.Format(CultureInfo.InvariantCulture, "colour ({0:F2}, {1:F2}, {2:F2}, {3:F2})", image.color.r, image.color.g, image.color.b, image.color.a);
            case RawImage image:
                return image.texture == null ? "no image" : "image " + image.texture.width + "x" + image.texture.height;
            case MeshFilter filter:
                // Triangle indices come in threes, so 36 indices print as 12 triangles.
                return "mesh " + filter.mesh.vertices.Length + " vertices " + filter.mesh.triangles.Length / 3 + " triangles";
            case Renderer renderer:
                return "materials " + string.Join(", ", renderer.materials.Select(material => material.shader.name
                    + (material.mainTexture == null ? "" : " texture " + material.mainTexture.name)
                    + (material.GetTextureOffset("_MainTex").Equals(Vector2.zero) ? "" : " offset " + material.GetTextureOffset("_MainTex"))));
            case MeshCollider collider:
                return collider.convex ? "convex collider" : "concave collider";
            case BoxCollider collider:
                return collider.isTrigger ? "trigger box" : "box collider";
            case LODGroup group:
                return "LOD size " + group.size;
            case Terrain terrain:
                TerrainData data = terrain.terrainData;
                // Heights are stored normalised to 0..1, so multiplying by size.y gives world
                // units: with size.y 600 and samples of 0.1..0.5, this prints 60.00..300.00.
                float[] heights = data.GetHeights(0, 0, data.heightmapResolution, data.heightmapResolution).Cast<float>().ToArray();
                return string.Format(CultureInfo.InvariantCulture, "terrain size {0} resolution {1} heights {2:F2}..{3:F2} layers {4}",
                    data.size, data.heightmapResolution, heights.Min() * data.size.y, heights.Max() * data.size.y, data.terrainLayers.Length);
            case RectTransform rect:
                // A zero sizeDelta prints nothing.
                return rect.sizeDelta.Equals(Vector2.zero) ? null : "size " + rect.sizeDelta;
            case Camera:
                return "camera";
            case Transform:
                return null;
        }
        return component.GetType().Name;
    }
}
