// A plain stand-in for the Unity engine, written for this project: typed commands play the part
// of the player's keyboard and mouse and of the editor's inspector, and run the frames.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Commands
    {
        /// <summary>Carries out one typed command; false once the game has quit.</summary>
        public static bool Run(string line)
        {
            string[] p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return true;
            try { Do(p, line.Trim()); }
            catch (CommandError e) { Console.WriteLine(e.Message); }
            // As Unity's event system does, an exception in a handler is logged and the run goes on.
            catch (Exception e) { Debug.LogException(e); }
            return !Engine.QuitRequested;
        }

        // What was held is let go of, and the game sees that in one more frame, so the next
        // command is a fresh press.
        static void Release()
        {
            Input.Hold(new KeyCode[0]);
            Engine.Step();
        }

        class CommandError : Exception { public CommandError(string m) : base(m) { } }

        static void Need(string[] p, int count, string usage)
        {
            if (p.Length < count) throw new CommandError("usage: " + usage);
        }

        static float Number(string s) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new CommandError($"not a number: {s}");

        static void Do(string[] p, string line)
        {
            switch (p[0])
            {
                case "press":
                    Need(p, 2, "press KEY[+KEY...]");
                    Input.Hold(Keys(p[1]));
                    Engine.Step();
                    Release();
                    break;
                case "hold":
                    Need(p, 3, "hold KEY[+KEY...] SECONDS");
                    Input.Hold(Keys(p[1]));
                    Engine.Run(Number(p[2]));
                    Release();
                    break;
                case "mouse":
                    Need(p, 3, "mouse BUTTON SECONDS");
                    int button = (int)Number(p[1]);
                    if (button < 0 || button > 2) throw new CommandError($"no such mouse button: {p[1]}");
                    Input.Hold(new KeyCode[0], button);
                    Engine.Run(Number(p[2]));
                    Release();
                    break;
                case "look":
                    Need(p, 3, "look DX DY");
                    Input.Move(Number(p[1]), Number(p[2]), 0);
                    Engine.Step();
                    break;
                case "scroll":
                    Need(p, 2, "scroll AMOUNT");
                    Input.Move(0, 0, Number(p[1]));
                    Engine.Step();
                    break;
                case "wait":
                    Need(p, 2, "wait SECONDS");
                    Engine.Run(Number(p[1]));
                    break;
                case "click":
                    Need(p, 2, "click NAME");
                    GameObject clicked = Find(p[1], true);
                    Button b = clicked.GetComponent<Button>();
                    if (b != null && b.interactable && b.enabled) b.onClick.Invoke();
                    else if (b == null && !PointerClick(clicked, PointerEventData.InputButton.Left)) throw new CommandError($"{p[1]} has no Button");
                    Engine.Step();
                    break;
                case "type":
                    Need(p, 2, "type NAME TEXT");
                    TMP_InputField field = Find(p[1], true).GetComponent<TMP_InputField>() ?? throw new CommandError($"{p[1]} has no input field");
                    field.text = line.Substring(line.IndexOf(p[1], line.IndexOf(' ')) + p[1].Length).Trim();
                    Engine.Step();
                    break;
                case "rightclick":
                    Need(p, 2, "rightclick NAME");
                    PointerClick(Find(p[1], true), PointerEventData.InputButton.Right);
                    Engine.Step();
                    break;
                case "drag":
                    Need(p, 3, "drag FROM TO");
                    Drag(Find(p[1], true), Find(p[2], true));
                    Engine.Step();
                    break;
                case "call":
                    Need(p, 4, "call NAME COMPONENT METHOD [ARG ...]");
                    Call(Find(p[1], false), p[2], p[3], p.Skip(4).ToArray());
                    Engine.Step();
                    break;
                case "show":
                    Need(p, 2, "show NAME");
                    Show(Find(p[1], false));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    throw new CommandError($"unknown command: {p[0]}");
            }
        }

        static KeyCode[] Keys(string spec) => spec.Split('+').Select(k =>
            Enum.TryParse(k, out KeyCode key) && !int.TryParse(k, out _) ? key : throw new CommandError($"no such key: {k}")).ToArray();

        /// <summary>An object by name, or a path of names and child indices from one, e.g. HotbarGrid/0.</summary>
        public static GameObject Find(string path, bool activeOnly)
        {
            string[] parts = path.Split('/');
            GameObject go = Engine.SceneObjects().FirstOrDefault(g => g.name == parts[0])
                ?? (activeOnly ? null : Engine.AllSceneObjects().FirstOrDefault(g => g.name == parts[0]))
                ?? throw new CommandError($"no {(activeOnly ? "active " : "")}object named {parts[0]}");
            foreach (string part in parts.Skip(1))
            {
                Transform t = go.transform;
                Transform child = int.TryParse(part, out int i) ? (i >= 0 && i < t.childCount ? t.GetChild(i) : null) : t.Find(part);
                go = child?.gameObject ?? throw new CommandError($"{go.name} has no child {part}");
            }
            if (activeOnly && !go.activeInHierarchy) throw new CommandError($"{path} is not active");
            return go;
        }

        /// <summary>Sends a click with the button to the object's click handlers; false if it has none.</summary>
        static bool PointerClick(GameObject target, PointerEventData.InputButton button)
        {
            var click = new PointerEventData { button = button, position = Input.mousePosition };
            IPointerClickHandler[] handlers = target.GetComponents<IPointerClickHandler>();
            // Only the target's own handlers receive the click here. Unity's event system passes a
            // click up to the nearest parent with a click handler when the object itself has none.
            foreach (IPointerClickHandler h in handlers) h.OnPointerClick(click);
            return handlers.Length > 0;
        }

        // As Unity's event system sends a drag: begin and drag on the source, drop on the target
        // with the source as the dragged object, end on the source.
        static void Drag(GameObject from, GameObject to)
        {
            // The target comes from a typed name, and the position is wherever the mouse already
            // was. In Unity, the drop target is whatever the raycast finds under the pointer at
            // release.
            var data = new PointerEventData { button = PointerEventData.InputButton.Left, position = Input.mousePosition, pointerDrag = from };
            foreach (IBeginDragHandler h in from.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            foreach (IDragHandler h in from.GetComponents<IDragHandler>()) h.OnDrag(data);
            // The drop goes only to the named object's own handlers. Unity passes it up to the
            // nearest parent with a drop handler.
            foreach (IDropHandler h in to.GetComponents<IDropHandler>()) h.OnDrop(data);
            foreach (IEndDragHandler h in from.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        }

        static void Call(GameObject go, string componentName, string methodName, string[] args)
        {
            Component c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == componentName)
                ?? throw new CommandError($"{go.name} has no {componentName}");
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length >= args.Length &&
                    x.GetParameters().Skip(args.Length).All(q => q.HasDefaultValue))
                ?? throw new CommandError($"{componentName} has no method {methodName} taking {args.Length} arguments");
            ParameterInfo[] ps = m.GetParameters();
            object[] values = ps.Select((q, i) => i < args.Length ? Convert(args[i], q.ParameterType) : q.DefaultValue).ToArray();
            object result;
            try { result = m.Invoke(c, values); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            if (m.ReturnType != typeof(void)) Console.WriteLine($"{methodName} returned {result}");
        }

        static object Convert(string s, Type t)
        {
            try { return t.IsEnum ? Enum.Parse(t, s) : System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture); }
            catch (Exception) { throw new CommandError($"can't read {s} as {t.Name}"); }
        }

        /// <summary>What a person would see of an object: whether it is active, its pose, its texts, images and fields.</summary>
        static void Show(GameObject go)
        {
            Transform t = go.transform;
            Console.WriteLine($"{go.name}: {(go.activeInHierarchy ? "active" : "inactive")}, position {t.position}, rotation {t.eulerAngles}");
            void Walk(GameObject g, string path)
            {
                foreach (Component c in g.GetComponents<Component>())
                {
                    if (c is TMP_Text text) Console.WriteLine($"  {path}: text \"{text.text}\"{(text.enabled ? "" : " (hidden)")}");
                    else if (c is Image image) Console.WriteLine($"  {path}: image {(image.sprite != null ? image.sprite.name : "none")}{(image.enabled ? "" : " (hidden)")}");
                    else if (c is TMP_InputField input) Console.WriteLine($"  {path}: input \"{input.text}\"");
                }
                foreach (Transform child in g.transform)
                    if (child.gameObject.activeSelf) Walk(child.gameObject, path + "/" + child.name);
            }
            if (go.activeInHierarchy) Walk(go, go.name);
        }
    }
}
