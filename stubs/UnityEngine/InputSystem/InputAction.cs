// Stand-in for UnityEngine.InputSystem's InputActionAsset, InputActionMap, InputAction, InputBinding and CallbackContext: actions with bindings, overrides saved and loaded as JSON (Unity does not run here).
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3,
        }

        public string path;
        public string overridePath; // null: no override; "": bound to nothing
        public string effectivePath => overridePath ?? path;
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => m_ActionMaps;

        // Set-up as in InputActionSetupExtensions (the host builds the asset with these).
        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            m_ActionMaps.Add(map);
            return map;
        }

        // "Action" searches every map in order; "Map/Action" searches that map (names ignore case). Null when not found.
        public InputAction FindAction(string actionNameOrId)
        {
            int slash = actionNameOrId.IndexOf('/');
            foreach (var map in m_ActionMaps)
            {
                if (slash >= 0 && !string.Equals(map.name, actionNameOrId.Substring(0, slash), StringComparison.OrdinalIgnoreCase)) continue;
                var found = map.FindAction(actionNameOrId.Substring(slash + 1));
                if (found != null) return found;
            }
            return null;
        }

        class OverrideEntry { public string action; public int index; public string path; }
        class OverrideList { public List<OverrideEntry> bindings = new List<OverrideEntry>(); }

        // {"bindings":[{"action":"Map/Action","index":bindingIndex,"path":overridePath}, ...]} for every overridden binding.
        public string SaveBindingOverridesAsJson()
        {
            var list = new OverrideList();
            foreach (var map in m_ActionMaps)
                foreach (var action in map.actions)
                    for (int i = 0; i < action.bindings.Count; i++)
                        if (action.bindings[i].overridePath != null)
                            list.bindings.Add(new OverrideEntry { action = map.name + "/" + action.name, index = i, path = action.bindings[i].overridePath });
            return JsonConvert.SerializeObject(list);
        }

        // Replaces every override with those in the JSON; entries naming no existing binding are skipped.
        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting) foreach (var map in m_ActionMaps) map.RemoveAllBindingOverrides();
            var list = JsonConvert.DeserializeObject<OverrideList>(json);
            if (list?.bindings == null) return;
            foreach (var entry in list.bindings)
            {
                var action = entry.action == null ? null : FindAction(entry.action);
                if (action != null && entry.index >= 0 && entry.index < action.bindings.Count)
                    action.ApplyBindingOverride(entry.index, entry.path);
            }
        }
    }

    public class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();
        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;

        public InputActionMap(string name = null) { this.name = name; }

        // Set-up as in InputActionSetupExtensions.AddAction (binding: the first binding's path).
        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name);
            if (binding != null) action.AddBinding(binding);
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string nameOrId) => m_Actions.Find(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));

        public void RemoveAllBindingOverrides() { foreach (var action in m_Actions) action.RemoveAllBindingOverrides(); }
    }

    public class InputAction
    {
        readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;

        public InputAction(string name = null) { this.name = name; }

        // Set-up as in InputActionSetupExtensions.AddBinding.
        public void AddBinding(string path) => m_Bindings.Add(new InputBinding { path = path });

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var binding = m_Bindings[bindingIndex];
            binding.overridePath = path;
            m_Bindings[bindingIndex] = binding;
        }

        public void RemoveAllBindingOverrides()
        {
            for (int i = 0; i < m_Bindings.Count; i++) ApplyBindingOverride(i, null);
        }

        // Every binding's display string joined with " | ", as Unity does.
        public string GetBindingDisplayString(InputBinding.DisplayStringOptions options = default)
        {
            var parts = new List<string>();
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                string s = GetBindingDisplayString(i, options);
                if (s != "") parts.Add(s);
            }
            return string.Join(" | ", parts);
        }

        // The display name of the bound control: the last path part in words ("<Keyboard>/leftArrow" -> "Left Arrow");
        // mouse buttons have short names (LMB, RMB, MMB) unless DontUseShortDisplayNames is given.
        public string GetBindingDisplayString(int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            var binding = m_Bindings[bindingIndex];
            string path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            if (string.IsNullOrEmpty(path)) return "";
            string control = path.Substring(path.LastIndexOf('/') + 1);
            if ((options & InputBinding.DisplayStringOptions.DontUseShortDisplayNames) == 0 && path.StartsWith("<Mouse>"))
            {
                if (control == "leftButton") return "LMB";
                if (control == "rightButton") return "RMB";
                if (control == "middleButton") return "MMB";
            }
            var words = new StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                if (i == 0) words.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(control[i - 1]))) words.Append(' ').Append(c);
                else words.Append(c);
            }
            return words.ToString();
        }

        public struct CallbackContext
        {
            readonly InputActionPhase m_Phase;
            readonly object m_Value;

            // Stand-in constructor (the host and tests make the context a press would give).
            public CallbackContext(InputActionPhase phase, object value = null) { m_Phase = phase; m_Value = value; }

            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            // The value as TValue (numbers converted), or default when there is none.
            public TValue ReadValue<TValue>() where TValue : struct
                => m_Value is TValue v ? v : m_Value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)) ? (TValue)Convert.ChangeType(m_Value, typeof(TValue)) : default;
        }
    }
}
