// Stand-in for UnityEngine.InputSystem.InputActionAsset (Input System package): the action maps read
// from an .inputactions JSON text ("maps", each with "actions" {name, type, expectedControlType,
// interactions} and "bindings" {name, id, path, interactions, groups, action, isComposite,
// isPartOfComposite}), with one binding mask over all of its actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Builds action maps, actions and bindings from .inputactions JSON and holds one binding mask
    /// over all of them. Unlike the package's FromJson, it drops control schemes and processors.
    /// Its FindActionMap and FindAction match names only, while the package also accepts map and
    /// action IDs.
    /// </summary>
    public class InputActionAsset : ScriptableObject, IInputActionCollection
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();
        private InputBinding? mask;

        public InputBinding? bindingMask
        {
            get => mask;
            set
            {
                mask = value;
                foreach (var action in this)
                {
                    action.OnBindingsChanged();
                }
            }
        }

        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? string.Empty;
            foreach (var mapJson in root["maps"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var map = new InputActionMap((string)mapJson["name"]) { asset = asset };
                foreach (var actionJson in mapJson["actions"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var typeName = (string)actionJson["type"];
                    var type = string.IsNullOrEmpty(typeName)
                        ? InputActionType.Value
                        : (InputActionType)Enum.Parse(typeof(InputActionType), typeName, true);
                    map.AddAction(new InputAction((string)actionJson["name"], type,
                        (string)actionJson["expectedControlType"], (string)actionJson["interactions"]));
                }
                foreach (var bindingJson in mapJson["bindings"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var action = map.FindAction((string)bindingJson["action"] ?? string.Empty);
                    if (action == null)
                    {
                        continue;
                    }
                    action.BindingList.Add(new InputBinding((string)bindingJson["path"], (string)bindingJson["groups"], (string)bindingJson["name"])
                    {
                        interactions = (string)bindingJson["interactions"],
                        action = action.name,
                        id = (string)bindingJson["id"] ?? Guid.NewGuid().ToString(),
                        isComposite = (bool?)bindingJson["isComposite"] ?? false,
                        isPartOfComposite = (bool?)bindingJson["isPartOfComposite"] ?? false,
                    });
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'.", nameof(nameOrId));
            }
            return map;
        }

        // The action named "Map/Action", or by its name alone in any map; null when there is none.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var slash = actionNameOrId.IndexOf('/');
            var action = slash < 0
                ? maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null)
                : FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'.", nameof(actionNameOrId));
            }
            return action;
        }

        // Whether any binding names a control of this device's layout.
        public bool IsUsableWithDevice(InputDevice device)
        {
            return this.SelectMany(a => a.BindingList)
                .Any(b => InputBinding.TryParsePath(b.effectivePath, out var layout, out _) && device.MatchesLayout(layout));
        }

        public void Enable()
        {
            foreach (var map in maps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (var map in maps)
            {
                map.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actions).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
