/*
 * Builds in code the scene the weather scripts expect: their components, the login, main and
 * setting panels, the input fields, the city dropdown, the result texts and two tile maps. It then
 * replays the actions given as command-line words and prints the object tree. Main reads the words
 * in order, and each action takes the arguments after it; an unknown word ends the run without
 * printing. Every top-level object is made through Root, so Menu and Print reach it by walking
 * Roots. Time passes only in Wait and WaitUntil, which run the engine's frames, and Press calls
 * each handler, logging an exception instead of ending the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: builds in code the scene that the scripts find and are wired to, runs the
/// engine's loop and does what a user does on the screen.
/// </summary>
public class ExampleScene
{
    /// <summary>
    /// These are kept as fields because the actions and Print need objects that GameObject.Find
    /// cannot return while they or a parent are inactive.
    /// </summary>
    public GameObject Script, ScriptLoginController, LoginPanel, MainPanel, SettingPanel, NowCastMap, DispersingCastMap, Test;
    public InputField InputFieldZ, InputFieldX, InputFieldY;
    public Dropdown CityName;
    /// <summary>
    /// Top-level objects in creation order; Print lists them and Menu searches them in this order,
    /// so the first root holding a matching component wins.
    /// </summary>
    public readonly List<GameObject> Roots = new List<GameObject>();

    public static void Main(string[] args)
    {
        var scene = new ExampleScene();
        // The scene starts before the user can act.
        scene.Wait(0);
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                // Each case moves i past the arguments it takes. For "login 1 2 3 Town wait 5",
                // this case takes 1 to Town, and the loop's i++ then lands on wait.
                case "login": scene.Login(args[++i], args[++i], args[++i], args[++i]); break;
                case "logout": scene.Logout(); break;
                case "refresh": scene.Refresh(); break;
                case "menu": scene.Menu(args[++i], args[++i]); break;
                case "wait": scene.Wait(float.Parse(args[++i])); break;
                default: Console.WriteLine("Unknown action: " + args[i]); return;
            }
        }
        // MainGUIController copies the results to the screen six times, 0.9 s apart.
        scene.Wait(7);
        Console.Write(scene.Print());
    }

    public ExampleScene()
    {
        // The engine's lists are static, so without this reset a second scene in the same process
        // would also start the first one's objects and run its coroutines.
        EngineLoop.Reset();
        Script = Root("Script");
        Script.AddComponent<NowCast>();
        Script.AddComponent<DispersingCast>();
        Script.AddComponent<WeatherGetter>();
        Script.AddComponent<MainGUIController>();
        var panelSwitchController = Script.AddComponent<PanelSwitchController>();
        ScriptLoginController = Root("ScriptLoginController");
        Wire(ScriptLoginController.AddComponent<LoginController>(), "Script", Script);
        ScriptLoginController.AddComponent<PrimaryAreaGetter>();

        LoginPanel = Root("LoginPanel");
        InputFieldZ = Child(LoginPanel, "InputField Z").AddComponent<InputField>();
        InputFieldX = Child(LoginPanel, "InputField X").AddComponent<InputField>();
        InputFieldY = Child(LoginPanel, "InputField Y").AddComponent<InputField>();
        CityName = Child(LoginPanel, "Dropdown CityName").AddComponent<Dropdown>();
        CityName.AddOptions(new List<string> { "市町村を選択" });
        MainPanel = Root("MainPanel");
        foreach (string text in new[] { "Text_NowCastTime", "Text_NowCast", "Text_DispersingCastTime", "Text_DispersingCast", "Text_NormalForeCastTime", "Text_NormalForeCast" })
        {
            Child(MainPanel, text).AddComponent<Text>();
        }
        SettingPanel = Root("SettingPanel");
        Wire(panelSwitchController, "MainPanel", MainPanel, "SettingPanel", SettingPanel, "LoginPanel", LoginPanel, "Script", Script, "ScriptLoginController", ScriptLoginController);

        NowCastMap = Map("NowCast Map", 12);
        Wire(Script.GetComponent<NowCast>(), "NowCastMap", NowCastMap);
        DispersingCastMap = Map("DispersingCast Map", 17);
        Wire(Script.GetComponent<DispersingCast>(), "DispersingCastMap", DispersingCastMap);
        Root("SystemConfiguration").AddComponent<SystemConfiguration>();
        Test = Root("TEST");
        Test.AddComponent<TEST>();
        for (int i = 0; i < 3; i++)
        {
            Root("Plane (1)");
        }
        // These are deactivated before the first frame. The Start methods of the components on
        // Script wait until something activates it again, and the main and setting panels stay
        // hidden.
        Script.SetActive(false);
        MainPanel.SetActive(false);
        SettingPanel.SetActive(false);
    }

    private GameObject Root(string name)
    {
        var gameObject = new GameObject(name);
        Roots.Add(gameObject);
        return gameObject;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private GameObject Map(string name, int size)
    {
        var map = Root(name);
        for (int i = 0; i < size; i++)
        {
            AddTile(map);
        }
        return map;
    }

    /// <summary>Adds a tile to a map: a DataInfo, and a plane that shows the tile's texture.</summary>
    public static void AddTile(GameObject map)
    {
        // childCount is read before the tile is attached, so a map of 12 gets Tile (0) to Tile
        // (11).
        var tile = Child(map, "Tile (" + map.transform.childCount + ")");
        tile.AddComponent<DataInfo>();
        Child(tile, "Plane").AddComponent<Renderer>();
    }

    /// <summary>Sets [SerializeField] fields by name, as loading a scene does.</summary>
    private static void Wire(object component, params object[] fieldsAndValues)
    {
        // Takes name and value in pairs. A name the component's own type does not declare, such as
        // a private field of a base class, makes GetField return null and SetValue throw a
        // NullReferenceException.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
        {
            component.GetType().GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, fieldsAndValues[i + 1]);
        }
    }

    /// <summary>Runs a handler as the event system does: an exception is written and the run goes on.</summary>
    private static void Press(Action handler)
    {
        try
        {
            handler();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void Wait(float seconds)
    {
        // EngineLoop.Run checks the clock only after a frame, so even Wait(0) runs one frame. The
        // clock is real time, so Wait(7) takes about seven seconds.
        EngineLoop.Run(seconds);
    }

    /// <summary>Runs frames until the condition holds, for at most some seconds; true if it held.</summary>
    public bool WaitUntil(Func<bool> condition, float seconds = 10)
    {
        return EngineLoop.Run(seconds, condition);
    }

    public void Login(string z, string x, string y, string city)
    {
        // The dropdown starts with only the placeholder option, so this waits up to 10 s for a
        // script to add the cities; if none arrive, the login goes on anyway.
        WaitUntil(() => CityName.options.Count > 1);
        InputFieldZ.text = z;
        InputFieldX.text = x;
        InputFieldY.text = y;
        // FindIndex gives -1 for a city that is not listed, and Max turns that into 0, the
        // placeholder. With options [placeholder, A, B], city B selects 2.
        CityName.value = Math.Max(0, CityName.options.FindIndex(option => option.text == city));
        Press(ScriptLoginController.GetComponent<LoginController>().OnValidateButtonPressed);
    }

    public void Logout()
    {
        // Each handler gets its own Press, so the login controller's Logout still runs if the
        // panel switch throws.
        Press(Script.GetComponent<PanelSwitchController>().OnLogout);
        Press(ScriptLoginController.GetComponent<LoginController>().Logout);
    }

    public void Refresh()
    {
        Press(Script.GetComponent<MainGUIController>().DataSetToGUI);
    }

    /// <summary>Runs a component's [ContextMenu] item by its name, as the editor does.</summary>
    public void Menu(string component, string item)
    {
        // Only root objects are searched, and a component is matched by its type's simple name.
        // The first root whose component has a [ContextMenu] method with this item text runs it.
        foreach (var gameObject in Roots)
        {
            var target = gameObject.GetComponent(component);
            var method = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttributes<ContextMenu>().Any(menu => menu.menuItem == item));
            if (method != null)
            {
                // An exception inside the method reaches Press wrapped in
                // TargetInvocationException, and a method that takes parameters throws
                // TargetParameterCountException; Press logs either one.
                Press(() => method.Invoke(target, null));
                return;
            }
        }
        Console.WriteLine("No menu item " + item + " on " + component);
    }

    /// <summary>The screen: each object under its parent, with what the user sees on it.</summary>
    public string Print()
    {
        var screen = new StringBuilder();
        foreach (var gameObject in Roots)
        {
            Print(screen, gameObject.transform, "");
        }
        return screen.ToString();
    }

    private static void Print(StringBuilder screen, Transform transform, string indent)
    {
        var gameObject = transform.gameObject;
        screen.Append(indent + gameObject.name + (gameObject.activeSelf ? "" : " (inactive)"));
        var text = gameObject.GetComponent<Text>()?.text ?? gameObject.GetComponent<InputField>()?.text;
        var dropdown = gameObject.GetComponent<Dropdown>();
        var renderer = gameObject.GetComponent<Renderer>();
        if (text != null)
        {
            // Trailing whitespace is dropped, and each further line is indented four spaces past
            // the object's own indent. A two-line text on an object indented two spaces thus puts
            // its second line six spaces in.
            screen.Append(": " + text.TrimEnd().Replace("\r\n", "\n").Replace("\n", "\n" + indent + "    "));
        }
        else if (dropdown != null)
        {
            screen.Append(": " + dropdown.options[dropdown.value].text);
        }
        else if (renderer != null)
        {
            var texture = renderer.material.GetTexture("_MainTex");
            // Prints the texture's size in pixels, or blank when no texture has been set on
            // _MainTex.
            screen.Append(texture ? ": " + texture.width + "x" + texture.height : ": blank");
        }
        screen.AppendLine();
        for (int i = 0; i < transform.childCount; i++)
        {
            Print(screen, transform.GetChild(i), indent + "  ");
        }
    }
}
