/*
 * Drives the game from a text script: each line loses its '#' comment, is split on whitespace,
 * echoed with a "> " prefix and dispatched on its first word. Scene loads, clicks, key presses and
 * mouse movement go through EngineHost and are followed by frames, so their effects land before
 * the next line runs, while show, points, scene and entities print state to the output writer.
 * Words this switch does not know go to the Structure partial method, which sets handled when it
 * owns the command. Start has to run before RunAll or Execute so the scenes are registered and the
 * engine booted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The typed commands of the start, one a line ('#' starts a comment):
///   load SCENE [additive]      load a scene from the build list
///   click NAME                 pointer click on an object (its buttons and click handlers)
///   press KEY [FRAMES]         hold a key (W, Space, Mouse0 ...) for FRAMES frames (1), then release it
///   look DX DY [FRAMES]        mouse axes "Mouse X"/"Mouse Y" for FRAMES frames (1)
///   run [FRAMES]               run frames (1)
///   show NAME                  an object's state: active, position, texts, values
///   points                     the GlobalPointSystem values
///   scene                      the active scene and the loaded ones
///   entities [COMPONENT]       the entities (with that component) and their components
///   set NAME COMPONENT FIELD VALUE   set a field of an object's component, as the inspector does
///   quit
/// </summary>
public partial class Commands
{
    /// <summary>
    /// The echo of each command and every report go to this writer.
    /// </summary>
    readonly TextWriter _out;

    public Commands(TextWriter output)
    {
        _out = output;
    }

    public void Start()
    {
        // Scenes are registered before booting, and before Quiz is loaded by name.
        GameScenes.RegisterBuildList();
        EngineHost.Boot();
        SceneManager.LoadScene(GameScenes.Quiz);
        // One frame lets the load take effect, so the first command already sees the quiz objects.
        EngineHost.Frame();
    }

    public void RunAll(TextReader input)
    {
        string line;
        // Reading stops at the end of input or as soon as EngineHost reports a quit request; lines
        // after that are left unread.
        while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
        {
            Execute(line);
        }
        if (EngineHost.QuitRequested) _out.WriteLine("application quit");
    }

    public void Execute(string line)
    {
        // Everything from the first '#' on is dropped, so "run 5 # wait" runs five frames; a line
        // holding only a comment or whitespace yields no words and prints nothing.
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the empty
        // pieces, so the echo shows the words joined by single spaces.
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        _out.WriteLine("> " + string.Join(" ", words));
        try
        {
            // Command words match without regard to case; arguments keep theirs.
            switch (words[0].ToLowerInvariant())
            {
                case "load":
                    // Any third word, whatever it says, makes the load additive.
                    SceneManager.LoadScene(words[1], words.Length > 2 ? LoadSceneMode.Additive : LoadSceneMode.Single);
                    EngineHost.Frame();
                    break;
                case "click":
                    var target = Find(words[1]);
                    if (target == null) { _out.WriteLine("no object " + words[1]); break; }
                    EngineHost.Click(target);
                    EngineHost.Frame();
                    break;
                case "press":
                    Press(words[1], Count(words, 2));
                    break;
                case "look":
                    EngineHost.SetAxis("Mouse X", Number(words[1]));
                    EngineHost.SetAxis("Mouse Y", Number(words[2]));
                    // Both axes stay set for the whole run of frames and are then zeroed, so the
                    // movement stops with the command.
                    EngineHost.RunFrames(Count(words, 3));
                    EngineHost.SetAxis("Mouse X", 0);
                    EngineHost.SetAxis("Mouse Y", 0);
                    break;
                case "run":
                    EngineHost.RunFrames(Count(words, 1));
                    break;
                case "show":
                    Show(words[1]);
                    break;
                case "points":
                    ShowPoints();
                    break;
                case "scene":
                    var names = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
                    _out.WriteLine("active " + SceneManager.GetActiveScene().name + ", loaded: " + string.Join(", ", names));
                    break;
                case "entities":
                    ShowEntities(words.Length > 1 ? words[1] : null);
                    break;
                case "set":
                    Set(words);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    bool handled = false;
                    // Only when the structure tools also decline is the word reported as unknown.
                    Structure(words, ref handled);
                    if (!handled) _out.WriteLine("unknown command " + words[0]);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is InvalidCastException)
        {
            // Missing words (IndexOutOfRangeException), unparsable numbers (FormatException) and
            // values Convert.ChangeType cannot turn into a field's type (InvalidCastException)
            // land here and print the comment-free line; other exceptions propagate to the caller.
            _out.WriteLine("bad arguments: " + line.Trim());
        }
    }

    /// <summary>
    /// The structure generator's editor commands (Commands.Structure.cs).
    /// </summary>
    partial void Structure(string[] words, ref bool handled);

    void Press(string key, int frames)
    {
        // "Mouse0", "Mouse1" and so on hold that mouse button; any other word, "Mouse" with no
        // number included, is parsed as a KeyCode name ignoring case, so "space" means
        // KeyCode.Space.
        if (key.StartsWith("Mouse", StringComparison.OrdinalIgnoreCase) && int.TryParse(key.Substring(5), out int button))
        {
            EngineHost.SetMouseButton(button, true);
            EngineHost.RunFrames(frames);
            EngineHost.SetMouseButton(button, false);
        }
        else
        {
            var code = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
            EngineHost.SetKey(code, true);
            EngineHost.RunFrames(frames);
            EngineHost.SetKey(code, false);
        }
        // One more frame after the release so the key-up is seen before the next command.
        EngineHost.Frame();
    }

    static int Count(string[] words, int index)
    {
        // A missing count defaults to 1: "run 3" runs three frames, "run" runs one.
        return words.Length > index ? int.Parse(words[index], CultureInfo.InvariantCulture) : 1;
    }

    static float Number(string word)
    {
        // Invariant culture keeps the decimal separator a '.', whatever the machine's locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Finds an object by name among every object, inactive and persistent ones included.
    /// </summary>
    public static GameObject Find(string name)
    {
        // Searching Transforms reaches every GameObject, and true includes inactive ones. With
        // duplicate names the first object returned wins, an order this code does not set.
        return UnityEngine.Object.FindObjectsOfType<Transform>(true)
            .Select(t => t.gameObject)
            .FirstOrDefault(go => go.name == name);
    }

    void Show(string name)
    {
        var go = Find(name);
        if (go == null) { _out.WriteLine("no object " + name); return; }
        var s = new StringBuilder();
        s.Append(go.name).Append(": ").Append(go.activeInHierarchy ? "active" : "inactive");
        var p = go.transform.position;
        // Adding 0f turns negative zero into zero so "-0" never appears; positions show up to two
        // decimals and rotations one.
        s.Append(string.Format(CultureInfo.InvariantCulture, " position ({0:0.##}, {1:0.##}, {2:0.##})", p.x + 0f, p.y + 0f, p.z + 0f));
        var e = go.transform.eulerAngles;
        s.Append(string.Format(CultureInfo.InvariantCulture, " rotation ({0:0.#}, {1:0.#}, {2:0.#})", e.x + 0f, e.y + 0f, e.z + 0f));
        // Texts, sliders, particle systems and animators are gathered from the object and all its
        // children, inactive ones included.
        foreach (var text in go.GetComponentsInChildren<TMP_Text>(true)) s.Append(" text \"").Append(text.text).Append('"');
        foreach (var slider in go.GetComponentsInChildren<Slider>(true)) s.Append(" slider ").Append(slider.value.ToString(CultureInfo.InvariantCulture));
        foreach (var particles in go.GetComponentsInChildren<ParticleSystem>(true)) s.Append(particles.isPlaying ? " particles playing" : " particles stopped");
        // Each animator reports only its "Die" bool.
        foreach (var animator in go.GetComponentsInChildren<Animator>(true)) s.Append(animator.GetBool("Die") ? " animator Die" : " animator idle");
        _out.WriteLine(s.ToString());
    }

    void Set(string[] w)
    {
        var go = Find(w[1]);
        // The component is matched by simple type name; the first such component on the object is
        // used.
        var component = go == null ? null : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == w[2]);
        if (component == null) { _out.WriteLine(go == null ? "no object " + w[1] : "no component " + w[2] + " on " + w[1]); return; }
        // Instance fields of any access are found, so private serialized fields can be set;
        // properties cannot be set this way.
        var field = component.GetType().GetField(w[3], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (field == null) { _out.WriteLine(w[2] + " has no field " + w[3]); return; }
        // Conversion uses invariant culture: a float field given "2.5" receives 2.5f, while an int
        // field given "2.5" throws FormatException.
        field.SetValue(component, Convert.ChangeType(w[4], field.FieldType, CultureInfo.InvariantCulture));
    }

    void ShowPoints()
    {
        // Only a notice is printed while no point system exists.
        var g = GlobalPointSystem.Instance;
        if (g == null) { _out.WriteLine("no GlobalPointSystem"); return; }
        _out.WriteLine($"points total {g.pointTotal} fire {g.pointFire} air {g.pointAir} earth {g.pointEarth} water {g.pointWater}; " +
                       $"element '{g.elementType}' major '{g.majorElement}' minor '{g.minorElement}' personality '{g.personalityType}'");
        // The level selection line appears only when the level system exists.
        if (GlobalLevelSystem.Instance != null) _out.WriteLine($"level selection {GlobalLevelSystem.Instance.levelSelection}");
    }

    void ShowEntities(string component)
    {
        var world = World.DefaultGameObjectInjectionWorld;
        if (world == null) { _out.WriteLine("no world"); return; }
        var em = world.EntityManager;
        // Every entity of the default world is a candidate; the optional component name filters
        // them below.
        var entities = em.GetAllEntities(Allocator.Temp);
        int shown = 0;
        foreach (var entity in entities)
        {
            // Component types are compared by simple managed type name, so "entities
            // LocalTransform" keeps only entities that have it.
            var types = em.GetComponentTypes(entity, Allocator.Temp).Select(t => t.GetManagedType().Name).ToList();
            if (component != null && !types.Contains(component)) continue;
            shown++;
            var line = new StringBuilder($"Entity({entity.Index}) {em.GetName(entity)}: {string.Join(", ", types)}");
            // Position and rotation come from LocalTransform, so they are relative to the entity's
            // parent when it has one.
            if (em.HasComponent<Unity.Transforms.LocalTransform>(entity))
            {
                var local = em.GetComponentData<Unity.Transforms.LocalTransform>(entity);
                var e = ((Quaternion)local.Rotation).eulerAngles;
                line.Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0.##}, {1:0.##}, {2:0.##}) rotation ({3:0.#}, {4:0.#}, {5:0.#})",
                    local.Position.x, local.Position.y, local.Position.z, e.x + 0f, e.y + 0f, e.z + 0f));
            }
            if (em.HasComponent<HealthComponent>(entity))
                line.Append(" health " + em.GetComponentData<HealthComponent>(entity).Health.ToString(CultureInfo.InvariantCulture));
            // Both health components print as "health"; the target one adds "isDead" when that
            // flag is set.
            if (em.HasComponent<EntityTargetHealth>(entity))
            {
                var target = em.GetComponentData<EntityTargetHealth>(entity);
                line.Append(" health " + target.Health.ToString(CultureInfo.InvariantCulture) + (target.isDead ? " isDead" : ""));
            }
            _out.WriteLine(line.ToString());
        }
        // The count covers only the entities that passed the filter.
        _out.WriteLine(shown + " entities");
    }
}
