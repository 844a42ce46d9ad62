// The host's part that Unity plays: builds the menu and workshop scenes, as the editor's scenes and prefabs
// would, runs the frames and feeds the player's input, a line each from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Workshop
{
    /// <summary>
    /// Each frame advances time by 1/64 s. The step is a power of two, so it is exact in float and
    /// "wait 1" runs exactly 64 frames with no drift.
    /// </summary>
    const float FrameTime = 1f / 64;
    /// <summary>
    /// Garage sets this when it builds the workshop. After Load clears the scenes its object is
    /// destroyed, so it converts to false even though the field still holds the old reference.
    /// </summary>
    public static RobotMonitor Monitor;

    public static void Main()
    {
        Load();
        Console.WriteLine(Show());
        for (string line; (line = Console.ReadLine()) != null;)
        {
            try { Play(line); }
            // Unity logs a script's exception and plays on.
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            Console.WriteLine(Show());
        }
    }

    /// <summary>
    /// Registers two scene builders, index 0 the menu and index 1 the workshop, then loads the
    /// menu. Clearing the list first lets Load run again, as each test does, and keeps Garage at
    /// index 1.
    /// </summary>
    public static void Load()
    {
        SceneManager.scenesInBuild.Clear();
        SceneManager.scenesInBuild.Add(() =>
        {
            var menu = new GameObject("Menu").AddComponent<LoadLevel>();
            // The 1 is Garage's index in scenesInBuild.
            Button("Play", () => menu.LoadALevel(1));
        });
        SceneManager.scenesInBuild.Add(Garage);
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// The first word is the command and every later word is read as an invariant-culture float. A
    /// word that fails to parse becomes NaN, which makes numbers false, so a guarded case falls
    /// through to default. For example "drag 1 2 x 4" prints unknown, and so does an empty line,
    /// whose command is null.
    /// </summary>
    public static void Play(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] n = words.Skip(1).Select(w => float.TryParse(w, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        bool numbers = n.All(float.IsFinite);
        switch (words.FirstOrDefault())
        {
            // Only an active object with exactly that name is found. A missing object, or one
            // without a Button, falls through to default.
            case "click" when words.Length == 2 && GameObject.Find(words[1])?.GetComponent<Button>() is Button button:
                button.onClick();
                break;
            // Presses at the start point in one frame, moves in five equal one-frame steps, then
            // releases in a frame of its own. Scripts therefore see a down, five drags and an up.
            // For "drag 0 0 10 5" the mouse goes through (2, 1), (4, 2) and on to exactly (10, 5).
            case "drag" when n.Length == 4 && numbers:
                Input.mousePosition = new Vector3(n[0], n[1], 0);
                Press(0, true);
                for (int step = 1; step <= 5; step++)
                {
                    Input.mousePosition = new Vector3(n[0] + (n[2] - n[0]) * step / 5, n[1] + (n[3] - n[1]) * step / 5, 0);
                    Engine.Frame(FrameTime);
                }
                Press(0, false);
                break;
            // The button is down for one frame and up the next, so GetMouseButtonDown(1) is true
            // in exactly one frame.
            case "rightclick" when words.Length == 1:
                Press(1, true);
                Press(1, false);
                break;
            // Stopping half a frame early rounds to the nearest frame count: 0.2 s is 12.8 frames
            // and runs 13. Anything under 1/128 s, or negative, runs none.
            case "wait" when n.Length == 1 && numbers:
                for (float left = n[0]; left > FrameTime / 2; left -= FrameTime)
                    Engine.Frame(FrameTime);
                break;
            default:
                Console.WriteLine("unknown: " + line);
                break;
        }
    }

    /// <summary>
    /// Running a frame right after the change makes it show as a press or release edge in that
    /// frame.
    /// </summary>
    static void Press(int button, bool down)
    {
        Input.SetMouseButton(button, down);
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// A missing or destroyed Monitor means the menu. The race button's text comes from the first
    /// label on the button or its children, which is the Race Label child.
    /// </summary>
    static string Show()
    {
        if (!Monitor)
            return "scene: menu (click Play)";
        string text = $"scene: workshop, {Monitor.state} | {Monitor.ScoreText.text} | {Monitor.TravelDistanceText.text} | {Monitor.BestTravelDistanceText.text}"
            + $" | button: {Monitor.RaceButton.GetComponentInChildren<TextMeshProUGUI>().text} | camera {Monitor.Camera.position}";
        if (Monitor.ActiveSet == null)
            return text + "\n  no robot yet";
        RobotRoot body = Monitor.ActiveSet.Body;
        text += $"\n  {body.gameObject.name} {body.transform.position}, kinematic {body.GetComponent<Rigidbody2D>().isKinematic}, sockets "
            + string.Join(" ", body.AttachPoints.Select(s => s.transform.position));
        foreach (DragAndDropPart part in Monitor.ActiveSet.Parts)
            text += $"\n  {part.gameObject.name} {part.transform.position}" + (part.Attached ? " attached" : "");
        return text;
    }

    static void Garage()
    {
        Monitor = new GameObject("Robot Monitor").AddComponent<RobotMonitor>();
        Monitor.Camera = Place(new GameObject("Main Camera").AddComponent<Camera>(), 0, 0, -10);
        new GameObject("Background").AddComponent<Renderer>().gameObject.AddComponent<UVScroll>();
        // Parts wait nearer the camera than the sockets, so a press on an attached part takes the part.
        Monitor.PartsBox = Place(new GameObject("Parts Box").transform, -6, -3, -1);
        Monitor.RaceStartPosition = Place(new GameObject("Race Start").transform, 20, 0, 0);
        Monitor.ScoreText = Label("Score", "Completed Robots: 0");
        Monitor.TravelDistanceText = Label("Travel Distance", "Travel Distance: 0");
        Monitor.BestTravelDistanceText = Label("Best Travel Distance", "Best Travel Distance: 0");
        Monitor.RaceButton = Button("Race", Monitor.RaceTime);
        // Parented to the button so that GetComponentInChildren on the button finds this label.
        Label("Race Label", "Race!").transform.SetParent(Monitor.RaceButton.transform);
        Monitor.ResetButton = Button("Reset", Monitor.ResetParts);

        // The templates, inactive as prefab assets are.
        RobotRoot body = Body("Body", -1.5f, -1, 1.5f, -1, 0, 1.5f), walker = Body("Walker", -1, -1, 1, -1);
        // The walker gets a collider, a DragAndDropPart and a disabled hinge, like a part.
        Hinge(walker.gameObject);
        DragAndDropPart wheel = Part("Wheel", -3), leg = Part("Leg", -3), head = Part("Head", -3);
        // The foot is a child of the leg, so it moves with the leg and each copy of a leg brings
        // its own foot.
        Part("Foot", -4).transform.SetParent(leg.transform);
        Monitor.ValidRoots = new List<RobotRoot> { body, walker };
        Monitor.ValidParts = new List<DragAndDropPart> { wheel, leg };
        Monitor.ValidHeadParts = new List<DragAndDropPart> { head };
        // Inactive objects are not found by name, get no Start or Update, and are skipped by Live,
        // so only the copies take part. Instantiate turns each copy's root on again.
        foreach (Component template in new Component[] { body, walker, wheel, leg, head })
            template.gameObject.SetActive(false);
        // Each Instantiate makes a separate copy, so the set holds two wheels and a head, all at
        // the parts box.
        Monitor.ActiveSet = new RobotMonitor.PartSet
        {
            Body = UnityEngine.Object.Instantiate(body),
            Parts = new[] { wheel, wheel, head }.Select(p => UnityEngine.Object.Instantiate(p, Monitor.PartsBox.position, Monitor.PartsBox.rotation)).ToList()
        };
    }

    static Transform Place(Component made, float x, float y, float z)
    {
        made.transform.position = new Vector3(x, y, z);
        return made.transform;
    }

    static Button Button(string name, Action onClick)
    {
        var button = new GameObject(name).AddComponent<Button>();
        button.onClick = onClick;
        return button;
    }

    static TextMeshProUGUI Label(string name, string text)
    {
        var label = new GameObject(name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    // A kinematic body at the origin, with a socket at each pair of coordinates.
    static RobotRoot Body(string name, params float[] sockets)
    {
        var body = new GameObject(name).AddComponent<RobotRoot>();
        body.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
        body.AttachPoints = new List<AttachmentPoint>();
        // Sockets are read one per pair: Body's six numbers give sockets at (-1.5, -1), (1.5, -1)
        // and (0, 1.5).
        for (int i = 0; i < sockets.Length; i += 2)
        {
            var socket = new GameObject("Socket " + i / 2).AddComponent<AttachmentPoint>();
            // An attached part's hinge connects to this Rigidbody2D.
            socket.gameObject.AddComponent<Collider2D>().gameObject.AddComponent<Rigidbody2D>();
            // The socket is placed before it is parented. SetParent keeps the world position, and
            // the body sits at the origin, so the pair is also the socket's local offset.
            Place(socket, sockets[i], sockets[i + 1], 0).SetParent(body.transform);
            body.AttachPoints.Add(socket);
        }
        return body;
    }

    static DragAndDropPart Part(string name, float y) => Hinge(Place(new GameObject(name).AddComponent<Rigidbody2D>(), -6, y, -1).gameObject);

    // A part has a collider, and a hinge that is off until it is attached.
    static DragAndDropPart Hinge(GameObject made)
    {
        made.AddComponent<Collider2D>();
        var part = made.AddComponent<DragAndDropPart>();
        part.Joint = made.AddComponent<HingeJoint2D>();
        part.Joint.enabled = false;
        return part;
    }
}
