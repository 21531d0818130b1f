// The host's part, as Unity's player would do it: builds the app's scene, runs frames at about 60 a
// second and acts on typed UI actions from standard input between frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVMC4U;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Holds the objects Build creates and lets text commands read and set their components' public
/// members by reflection while frames run.
/// </summary>
public class Scene
{
    /// <summary>
    /// Objects made with a null parent. Find and Quit reach objects only through these, so the
    /// Client Actor and Bubble prefabs, made with new GameObject, are outside them.
    /// </summary>
    public readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Builds the scene as the Unity scene holds it, every public field wired; prefabs stay inactive
    /// and outside the scene.
    /// </summary>
    public static Scene Build()
    {
        Player.Reset();
        // Two monitors, matching the two index toggles named 0 and 1 made below.
        uDesktopDuplication.Manager.monitorCount = 2;
        RenderSettings.ambientLight = new Color(0.3f, 0.3f, 0.3f);
        var s = new Scene();

        var avatarSettings = s.Add<AvatarSettings>("Avatar Settings", null);
        var vmc = s.Add("VMC Receiver", avatarSettings.transform);
        // The VMC Receiver object stays inactive while its components are wired.
        vmc.SetActive(false);
        avatarSettings.externalReceiver = vmc.AddComponent<ExternalReceiver>();
        vmc.AddComponent<uOSC.uOscServer>().port = 39539;

        var monitor = s.Add<MonitorSettings>("Monitor Settings", avatarSettings.transform);
        var mt = monitor.transform;
        avatarSettings.monitorSettings = monitor;
        // Both settings objects share this one receiver instance.
        monitor.externalReceiver = avatarSettings.externalReceiver;
        monitor.volume = monitor.gameObject.AddComponent<PostProcessVolume>();
        // Bloom and ColorGrading are each added once, so GetSetting of either type finds exactly
        // these.
        monitor.volume.profile = new PostProcessProfile();
        monitor.volume.profile.AddSettings<Bloom>().intensity.value = 1;
        monitor.volume.profile.AddSettings<ColorGrading>().tonemapper.value = Tonemapper.ACES;
        monitor.monitorReflection = s.Add<MonitorReflection>("Monitor Reflection", mt);
        // MonitorReflection.Update sets this camera's enabled flag every frame, so it must not be
        // null.
        monitor.monitorReflection.reflectionCamera = monitor.monitorReflection.gameObject.AddComponent<Camera>();
        monitor.glow = s.Add<Light>("Glow", mt);
        monitor.monitor = s.Add<MeshRenderer>("Monitor", mt);
        monitor.monitor.sharedMaterial = new Material { name = "Monitor" };
        monitor.monitorIndexToggle = s.Add<ToggleGroup>("Monitor Index", mt);
        foreach (var index in new[] { "0", "1" })
        {
            // Joining the group means turning one index toggle on turns the other off.
            s.Add<Toggle>(index, monitor.monitorIndexToggle.transform).group = monitor.monitorIndexToggle;
        }
        // The Slider helper sets the range, and the slider's value is clamped into it, here 0 to
        // 5.
        monitor.glowSlider = s.Slider("Glow Slider", mt, 0, 5);
        monitor.ambientSlider = s.Slider("Ambient Slider", mt, 0, 1);
        monitor.bloomSlider = s.Slider("Bloom Slider", mt, 0, 10);
        monitor.reflectionsToggle = s.Add<Toggle>("Reflections Toggle", mt);
        monitor.tonemappingToggle = s.Add<Toggle>("Tonemapping Toggle", mt);
        monitor.syncPositionToggle = s.Add<Toggle>("Sync Position Toggle", mt);
        monitor.syncRotationToggle = s.Add<Toggle>("Sync Rotation Toggle", mt);
        monitor.fullMovementToggle = s.Add<Toggle>("Full Movement Toggle", mt);
        monitor.desktopTexture = s.Add<uDesktopDuplication.Texture>("Desktop", mt);

        var lights = s.Add<LightSettings>("Light Settings", null);
        foreach (var (name, color, intensity) in new[] { ("Key Light", new Color(1, 0.9f, 0.8f), 1.2f), ("Fill Light", new Color(0.6f, 0.7f, 1), 0.6f), ("Rim Light", new Color(1, 0.3f, 0.8f), 0.8f) })
        {
            // Each light sits under its own empty parent, named for example Key Light Parent.
            var light = s.Add<Light>(name, s.Add(name + " Parent", lights.transform).transform);
            light.color = color;
            light.intensity = intensity;
        }
        // Row template under Light UI: a slider with Handle and Fill, a toggle and a label. It
        // becomes lights.prefab.
        var row = s.Add("Light Row", s.Add("Light UI", lights.transform).transform);
        row.SetActive(false);
        var rowSlider = s.Slider("Slider", row.transform, 0, 2);
        // The cast relies on RectTransform being among the component types passed.
        rowSlider.handleRect = (RectTransform)s.Add("Handle", rowSlider.transform, typeof(RectTransform), typeof(Image)).transform;
        rowSlider.fillRect = (RectTransform)s.Add("Fill", rowSlider.transform, typeof(RectTransform), typeof(Image)).transform;
        s.Add<Toggle>("Toggle", row.transform);
        s.Add<TextMeshProUGUI>("Label", row.transform);
        lights.prefab = row;
        lights.defaultSlot = s.Add<SaveSlot>("Default Light Slot", lights.transform);
        lights.defaultSlot.lightSettings = lights;
        // A relative path, resolved against the folder Main makes current.
        lights.defaultSlot.path = "settings_light_default.json";

        var cameras = s.Add<CameraSettings>("Camera Settings", null);
        var ct = cameras.transform;
        cameras.previewCamera = s.Add<Camera>("Preview Camera", ct);
        // The controller goes on the preview camera's own object, and its overlay is a child of
        // that camera.
        var preview = cameras.previewCamera.gameObject.AddComponent<PreviewCameraController>();
        preview.disableOverlay = s.Add("Preview Overlay", cameras.previewCamera.transform);
        cameras.outputCamera = s.Add<Camera>("Output Camera", ct);
        cameras.outputCamera.fieldOfView = 45;
        cameras.outputCamera.transform.position = new Vector3(0, 1.4f, -1.5f);
        cameras.bodyTransform = s.Add<Transform>("Body", ct);
        cameras.bodyTransform.position = new Vector3(0, 1.1f, -2.2f);
        cameras.faceTransform = s.Add<Transform>("Face", ct);
        cameras.faceTransform.position = new Vector3(0, 1.5f, -0.6f);
        cameras.fovSlider = s.Slider("FOV Slider", ct, 20, 100);
        // A linear curve from (0, 0) to (1, 1).
        cameras.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        var lockButton = s.Add<LockButton>("Lock Button", null);
        lockButton.lockImage = lockButton.gameObject.AddComponent<Image>();
        lockButton.lockedSprite = new Sprite { name = "Locked" };
        lockButton.unlockedSprite = new Sprite { name = "Unlocked" };
        // The sprite is picked from the static LockButton.locked, so the image starts in step with
        // the lock state.
        lockButton.lockImage.sprite = LockButton.locked ? lockButton.lockedSprite : lockButton.unlockedSprite;

        var actor = new GameObject("Client Actor");
        // Kept inactive and outside roots. The Server gets it as clientActorPrefab.
        actor.SetActive(false);
        var clientActor = actor.AddComponent<ClientActor>();
        clientActor.faceMeshFilter = new GameObject("Face Mesh", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>();
        // Face Mesh is parented by hand because it is not made through Add.
        clientActor.faceMeshFilter.transform.parent = actor.transform;
        s.Add<Server>("Server", null).clientActorPrefab = actor;

        s.Add<TwitchIntegration>("Twitch", null).scopes = new[] { "chat:read" };

        var wand = s.Add<BubbleWand>("Bubble Wand", null);
        wand.transform.position = new Vector3(0.3f, 1.2f, 0.2f);
        wand.scaleRange = new Vector2(0.1f, 0.3f);
        var bubble = new GameObject("Bubble", typeof(MeshRenderer));
        bubble.SetActive(false);
        bubble.AddComponent<Bubble>();
        bubble.GetComponent<MeshRenderer>().sharedMaterial = new Material { name = "Bubble" };
        wand.bubblePrefab = bubble;

        var rail = s.Add<TransformSlider>("Key Rail", null);
        rail.gameObject.AddComponent<AudioSource>();
        // The rail is tilted -20 degrees about x, and its three keys are its children.
        rail.transform.rotation = Quaternion.Euler(-20, 0, 0);
        rail.gravity = new Vector3(0, -9.81f, 0);
        rail.velocityVolumeMultiplier = 1;
        rail.audioClips = new[] { new AudioClip { name = "Click" } };
        // Makes Key 1, Key 2 and Key 3, each a child of the rail with the same friction, angle and
        // width values.
        rail.sliderTransforms = Enumerable.Range(1, 3).Select(i => new TransformSlider.SliderTransform
        {
            transform = s.Add<Transform>("Key " + i, rail.transform),
            staticFriction = 0.3f,
            slidingFriction = 0.2f,
            maxAngleStart = 30,
            maxAngleEnd = 30,
            width = 0.02f
        }).ToArray();

        var arm = s.Add("Arm", null);
        arm.transform.localRotation = Quaternion.Euler(30, 0, 0);
        // Wrist's local 45 degrees about x compose with the Arm's 30, giving 75 degrees about x in
        // world space.
        s.Add<TwistBone>("Wrist", arm.transform).transform.localRotation = Quaternion.Euler(45, 0, 0);
        return s;
    }

    /// <summary>
    /// Makes the object with the given component types. Only a null parent puts it into roots; any
    /// other parent just holds it as a child.
    /// </summary>
    GameObject Add(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent == null)
        {
            roots.Add(go);
        }
        else
        {
            go.transform.parent = parent;
        }
        return go;
    }

    /// <summary>
    /// Passing typeof(T) makes the component exist, so GetComponent&lt;T&gt; finds it.
    /// </summary>
    T Add<T>(string name, Transform parent) where T : Component => Add(name, parent, typeof(T)).GetComponent<T>();

    Slider Slider(string name, Transform parent, float min, float max)
    {
        var slider = Add<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }

    /// <summary>A scene object by name, inactive ones included, else any active object.</summary>
    public GameObject Find(string name) =>
        roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).FirstOrDefault(t => t.name == name)?.gameObject ?? GameObject.Find(name);

    /// <summary>Deactivates the scene, as Unity does on quit, so each OnDisable saves its settings.</summary>
    public void Quit()
    {
        // Only roots are deactivated, and objects outside roots are left as they are.
        foreach (var root in roots)
        {
            root.SetActive(false);
        }
    }

    /// <summary>Acts on one input line; returns how many frames to run before the next.</summary>
    public int Handle(string line)
    {
        // Splits on spaces and drops empty words. A third word of up means release: key W up gives
        // pressed false, while key W or mouse 0 down give true.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        bool pressed = words.Length < 3 || words[2] != "up";
        switch (words.FirstOrDefault())
        {
            // A blank line does nothing.
            case null:
                return 0;
            case "key":
                // Key names ignore case, so key leftshift works. An unknown name or a missing word
                // throws, and Main prints the error.
                Input.SetKey(Enum.Parse<KeyCode>(words[1], true), pressed);
                return 0;
            case "mouse":
                // Only buttons 0 to 2 exist in the Input stub, and any other number throws there.
                Input.SetMouseButton(int.Parse(words[1]), pressed);
                return 0;
            case "move":
                // Parsing uses invariant culture, so 12.5 parses with a dot in any locale.
                Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);
                return 0;
            case "wait":
                // For wait N, Main runs N frames before it takes the next line.
                return int.Parse(words[1]);
        }
        // Any other line is name.member [value], split at the first dot and then at the first
        // space after it. Monitor Settings.glowSlider gives name Monitor Settings, member
        // glowSlider and value null. Light Settings.Save x.json gives member Save and value
        // x.json, with later spaces kept. A name that contains a dot cannot be addressed.
        int dot = line.IndexOf('.');
        string name = dot < 0 ? line : line.Substring(0, dot), rest = dot < 0 ? "" : line.Substring(dot + 1).Trim();
        int space = rest.IndexOf(' ');
        string member = space < 0 ? rest : rest.Substring(0, space), value = space < 0 ? null : rest.Substring(space + 1);
        var go = Find(name);
        if (go == null)
        {
            Console.WriteLine($"No GameObject named {name}");
            return 0;
        }
        // Public instance and static members only, so private ones cannot be reached.
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        // Components are tried in order, and within each one methods come before fields and
        // properties. The first match wins.
        foreach (var c in go.GetComponents<Component>())
        {
            var type = c.GetType();
            // Takes the first public method by that name with at most one parameter. With
            // overloads, which one comes first follows GetMethods, whose order .NET does not fix.
            var method = type.GetMethods(flags).FirstOrDefault(m => m.Name == member && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1);
            if (method != null)
            {
                var p = method.GetParameters().FirstOrDefault();
                // The argument is the value converted to the parameter type, else the parameter's
                // default, else null. A value given to a method without parameters is ignored.
                method.Invoke(c, p == null ? null : new[] { value != null ? Convert(value, p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null });
                return 0;
            }
            var field = type.GetField(member, flags);
            var property = type.GetProperty(member, flags);
            if (field == null && property == null)
            {
                // Neither member is here, so the next component is tried.
                continue;
            }
            if (value == null)
            {
                // With no value given, the current value is printed.
                var current = field != null ? field.GetValue(c) : property.GetValue(c);
                Console.WriteLine($"{name}.{member} = {Show(current)}");
            }
            else if (field != null)
            {
                // Text that Convert cannot turn into the member's type, such as a component
                // reference, throws, and Main prints the error.
                field.SetValue(c, Convert(value, field.FieldType));
            }
            else
            {
                property.SetValue(c, Convert(value, property.PropertyType));
            }
            return 0;
        }
        // Reached only when no component had a matching method, field or property.
        Console.WriteLine($"{name} has no member {member}");
        return 0;
    }

    /// <summary>Lists and arrays item by item, and plain structs field by field.</summary>
    static string Show(object value) => value switch
    {
        null or string => (string)value,
        System.Collections.IEnumerable items => "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]",
        ValueType when value.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType == typeof(ValueType) =>
            "{" + string.Join(", ", value.GetType().GetFields().Select(f => $"{f.Name}: {Show(f.GetValue(value))}")) + "}",
        _ => value.ToString()
    };

    /// <summary>
    /// Enums are parsed by name ignoring case, so aces gives Tonemapper.ACES. Everything else goes
    /// through ChangeType with invariant culture, so 0.5 and true parse.
    /// </summary>
    static object Convert(string value, Type type) =>
        type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
}

public static class Program
{
    /// <summary>
    /// Hand-off slot for one line from the reader thread. It is volatile so each thread sees the
    /// other's writes.
    /// </summary>
    static volatile string pending;
    /// <summary>
    /// Set once standard input ends, which is only after the last line was handled.
    /// </summary>
    static volatile bool ended;

    public static void Main()
    {
        // A Unity player runs in its own folder, where the settings files and redirect.html lie.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // Built after the directory change, so relative settings paths resolve in the program's
        // folder.
        var scene = Scene.Build();
        // Starts at zero, so the reader waits after each line until the main loop releases it.
        var handled = new SemaphoreSlim(0);
        // One line at a time: the next is read only once this one is handled, so a file dialog
        // may read its own line from standard input.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The reader blocks right after this, so pending is never overwritten before the
                // main loop takes it.
                pending = line;
                handled.Wait();
            }
            // Reached only after the last line was handled, so no line is lost at the end of
            // input.
            ended = true;
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0;
        int wait = 0;
        // Keeps running while frames are still owed to a wait, even after input has ended.
        while (wait > 0 || !ended)
        {
            // During a wait the line stays in pending, and the reader stays blocked.
            string line = wait == 0 ? pending : null;
            if (line != null)
            {
                pending = null;
                // quit stops without releasing the reader. The reader is a background thread, so
                // it does not keep the process alive.
                if (line.Trim() == "quit")
                {
                    break;
                }
                try
                {
                    wait = scene.Handle(line.Trim());
                }
                catch (Exception e)
                {
                    // Errors are printed and the loop goes on. Reflection wraps thrown errors in
                    // TargetInvocationException, so the inner one is shown.
                    Console.WriteLine($"{line}: {(e as TargetInvocationException)?.InnerException ?? e}");
                }
                // Released even after a failure, so the next line can be read.
                handled.Release();
            }
            double now = clock.Elapsed.TotalSeconds;
            // The delta is the real time since the last frame.
            Player.RunFrame((float)(now - last));
            last = now;
            // Every line is followed by at least one frame. For wait 3, this pass's frame drops
            // the count to 2, and two more frames bring it to 0 before the next line is taken.
            // wait 1 runs one frame, like any other command.
            wait = Math.Max(0, wait - 1);
            // Sleeps whatever is left of 16 ms after the frame: a 4 ms frame sleeps 12 ms, and a
            // frame over 16 ms sleeps 0. 16 ms gives about 62 frames a second.
            Thread.Sleep(Math.Max(0, 16 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
        }
        // Runs both on quit and at the end of input.
        scene.Quit();
    }
}
