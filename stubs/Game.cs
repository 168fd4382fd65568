// Stand-in for the game (a host that can't be had here), standing for the one build the plug-in was verified on:
// its buildings and their clicks, shipments and queues, its overlays and panels, its treasury and the managers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.Clickable;
using SuperFantasyKingdom.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SuperFantasyKingdom
{
    public enum ResourceType { Gold, Food, Wood, Stone, GoldOre }
    public class ResourceAmount { public ResourceType resource; public int amount; public ResourceAmount(ResourceType resource, int amount) { this.resource = resource; this.amount = amount; } }
    public sealed class ResourceData { public Sprite icon; }

    public sealed class Storage
    {
        public readonly Dictionary<ResourceType, int> stock = new Dictionary<ResourceType, int>(), space = new Dictionary<ResourceType, int>();
        public int GetStorageSpace(ResourceType resource) => space.GetValueOrDefault(resource);
        public void Add(ResourceAmount cargo) { stock[cargo.resource] = stock.GetValueOrDefault(cargo.resource) + cargo.amount; space[cargo.resource] = Math.Max(0, GetStorageSpace(cargo.resource) - cargo.amount); }
    }

    public sealed class GameManager { public static GameManager Instance = new GameManager(); public bool loaded; public bool IsGameLoaded() => loaded; }
    /// <summary>The treasury; a change of gold shows on the gold display, here the console.</summary>
    public sealed class ResourceManager
    {
        public static ResourceManager Instance = new ResourceManager(); private int coins;
        public int GetCoins() => coins;
        public void SetCoins(int coins) { this.coins = coins; }
        public void ResourceAmountChanged(ResourceType resource) { if (resource == ResourceType.Gold) Console.WriteLine("Gold display: " + coins); }
    }
    public sealed class RaceManager { public static RaceManager Instance = new RaceManager(); public ResourceData GetResourceData(ResourceType resource) => new ResourceData { icon = new Sprite { name = resource.ToString() } }; }
    public sealed class GamepadManager { public static GamepadManager Instance = new GamepadManager(); public GameObject selected; public void SetGameObjectToSelect(GameObject target, bool force) { selected = target; } }
    public sealed class SpellManager { public static SpellManager Instance = new SpellManager(); public bool casting; public bool IsAtCasting() => casting; }
    public sealed class FaithManager { public static FaithManager Instance = new FaithManager(); public bool worshipperMode, extraSpecialistMode; public bool IsInWorshipperMode() => worshipperMode; public bool IsInExtraSpecialistMode() => extraSpecialistMode; }

    public sealed class OverlayManager
    {
        public static OverlayManager Instance = new OverlayManager(); public UIOverlayVariable open;
        static OverlayManager() { Resources.Assets["UI/OverlayMessage"] = UIOverlayMessage.Prefab(); }
        public void OverlayVariable(Building building, List<UIBuildingOverlayElement> elements, string title) { Cancel(false); open = new GameObject("OverlayVariable").AddComponent<UIOverlayVariable>(); open.Generate(building, elements, title); }
        public void Confirm() { Cancel(false); }
        public void Cancel(bool sound) { if (open != null) UnityEngine.Object.Destroy(open.gameObject); open = null; }
    }
}

namespace SuperFantasyKingdom.Buildings
{
    public class Building : MonoBehaviour { }
    /// <summary>A building with a production queue; null where it has none, as a camp.</summary>
    public class BuildingCity : Building { public List<int> queue; [MethodImpl(MethodImplOptions.NoInlining)] public List<int> GetQueue() => queue; }
    /// <summary>Only a building that has a production queue takes a loaded one.</summary>
    public class BuildingResource : BuildingCity { [MethodImpl(MethodImplOptions.NoInlining)] public void SetQueue(List<int> queue) { if (this.queue != null && queue != null) this.queue = queue; } }
    public class BuildingResourceWorld : BuildingResource
    {
        public ResourceType resource; public int ready; public bool removed; private readonly Storage storage = new Storage();
        [MethodImpl(MethodImplOptions.NoInlining)] public void Start() { }
        [MethodImpl(MethodImplOptions.NoInlining)] public void ClickOnMarker() { if (ready <= 0) return; ResourceAmount cargo = new ResourceAmount(GetResource(), ready); ready = 0; GetStorage().Add(cargo); }
        public ResourceType GetResource() => resource;
        public Storage GetStorage() => storage;
        public string GetTitle() => name;
        public bool ShouldRemove() => removed;
    }
}

namespace SuperFantasyKingdom.Clickable
{
    public class ClickableSprite : MonoBehaviour
    {
        protected BoxCollider2D boxCollider2D; protected bool doNotHighlight;
        protected virtual void Awake() { }
        public virtual bool IsInteractable() => isActiveAndEnabled;
        public virtual void OnClick() { }
    }
}

namespace SuperFantasyKingdom.UI
{
    public abstract class UIBuildingOverlayElement { internal Transform selection; public abstract GameObject Draw(Building building); public Transform GetOverlaySelection() => selection; }
    /// <summary>A localized text, drawn as an object named by its key.</summary>
    public class UIBuildingOverlayElementLocalized : UIBuildingOverlayElement
    {
        public readonly string key; public UIBuildingOverlayElementLocalized(string key) { this.key = key; }
        public override GameObject Draw(Building building) { GameObject text = new GameObject(key); text.transform.SetParent(GetOverlaySelection()); return text; }
    }
    /// <summary>The game's own overlay of a building: a click opens its elements in the variable overlay.</summary>
    public class UIBuildingOverlay : ClickableSprite { public readonly List<UIBuildingOverlayElement> elements = new List<UIBuildingOverlayElement>(); public override void OnClick() { OverlayManager.Instance.OverlayVariable(GetComponent<Building>(), elements, name); } }

    public class UIOverlayVariable : MonoBehaviour
    {
        public string title;
        [MethodImpl(MethodImplOptions.NoInlining)] public void Generate(Building building, List<UIBuildingOverlayElement> elements, string title) { this.title = title; foreach (UIBuildingOverlayElement element in elements) { element.selection = transform; element.Draw(building); } }
    }

    public class UIOverlayMessage : MonoBehaviour
    {
        public string message; public ResourceAmount price;
        internal static GameObject Prefab()
        {
            GameObject panel = new GameObject("OverlayMessage"), buttons = new GameObject("Buttons"); buttons.transform.SetParent(panel.transform);
            panel.AddComponent<Image>(); panel.AddComponent<ContentSizeFitter>(); panel.AddComponent<VerticalLayoutGroup>(); panel.AddComponent<UIOverlayMessage>();
            foreach (string name in new[] { "Cancel", "Accept" }) { GameObject button = new GameObject(name); button.AddComponent<Button>(); button.transform.SetParent(buttons.transform); }
            return panel;
        }
        public void SetMessage(string message) { this.message = message; }
        public void SetCancel(string text, UnityAction action) { transform.Find("Buttons/Cancel").GetComponent<Button>().onClick = action; }
        public Button SetAccept(ResourceAmount price, UnityAction action, bool showPrice) { this.price = price; Button accept = transform.Find("Buttons/Accept").GetComponent<Button>(); accept.onClick = action; return accept; }
        public void RemoveAccept() { UnityEngine.Object.Destroy(transform.Find("Buttons/Accept").gameObject); }
    }
}
