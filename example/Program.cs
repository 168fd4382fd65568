// The start: plays the BepInEx loader's part and the game's, then takes the player's typed commands.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.Clickable;
using SuperFantasyKingdom.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the ResourceCampUpgrades plug-in from a console, standing in for both the loader and the
/// game. Main adds every BepInPlugin type in that assembly as a component on its own object, builds
/// one building with Place, and turns each typed line into a game action on it. Click, cancel and
/// buy act on the overlay that OverlayManager holds open. Show prints that overlay after each of
/// those commands.
/// </summary>
public static class Program
{
    /// <summary>Places an instance of the prefab, with a Click collider, and runs its Start.</summary>
    public static BuildingResourceWorld Place(string prefab, ResourceType resource, bool overlay = false)
    {
        // The building is named prefab plus "(Clone)" and has a child named Click with a
        // BoxCollider2D. The resource and the optional overlay are set before Start is called on
        // the last line, so code that runs at Start already finds them.
        GameObject building = new GameObject(prefab + "(Clone)"), click = new GameObject("Click"); click.AddComponent<BoxCollider2D>(); click.transform.SetParent(building.transform);
        BuildingResourceWorld site = building.AddComponent<BuildingResourceWorld>(); site.resource = resource;
        if (overlay) building.AddComponent<UIBuildingOverlay>().elements.AddRange(new[] { new UIBuildingOverlayElementLocalized("Text: " + prefab), new UIBuildingOverlayElementLocalized("Text: workers") });
        site.Start(); return site;
    }

    public static void Main(string[] args)
    {
        foreach (Type type in Assembly.Load("ResourceCampUpgrades").GetTypes()) if (type.GetCustomAttribute<BepInPlugin>() is BepInPlugin plugin) { Console.WriteLine("Loading [" + plugin.Name + " " + plugin.Version + "]"); new GameObject(plugin.GUID).AddComponent(type); }
        // Arguments are the prefab name, a ResourceType name and an optional "overlay". Enum.Parse
        // throws on an unknown resource, and fewer than two arguments throws on indexing. For
        // example, "HumanFarmOutside Food overlay" places a farm with the game's own overlay.
        GameManager.Instance.loaded = true; bool overlay = args.Length > 2 && args[2] == "overlay"; ResourceType resource = Enum.Parse<ResourceType>(args[1]); BuildingResourceWorld site = Place(args[0], resource, overlay); Storage storage = site.GetStorage();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // The second word is the number used by coins, space and ship. It is 0 when the word
            // is missing or not an integer, so "coins x" sets the coins to 0.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries); int number = words.Length > 1 && int.TryParse(words[1], out int given) ? given : 0;
            switch (words.Length > 0 ? words[0] : "")
            {
                case "coins": ResourceManager.Instance.SetCoins(number); break;
                case "click": site.GetComponent<ClickableSprite>()?.OnClick(); Show(); break;
                case "cancel": Press("Cancel"); Show(); break;
                case "buy": Press("Accept"); Console.WriteLine("Coins: " + ResourceManager.Instance.GetCoins()); Show(); break;
                case "space": storage.space[resource] = number; break;
                // The printed figure is stock after the marker click minus stock before it. It is
                // the whole amount the click added, not only the ready amount set here.
                case "ship": int before = storage.stock.GetValueOrDefault(resource); site.ready = number; site.ClickOnMarker(); Console.WriteLine("Delivered " + (storage.stock.GetValueOrDefault(resource) - before) + " " + resource + ", space left " + storage.GetStorageSpace(resource)); break;
                case "reload":
                    List<int> queue = site.GetQueue(); Console.WriteLine("Saved queue: " + (queue == null ? "none" : string.Join(", ", queue)));
                    // The queue is read before Destroy and handed to the new building, standing in
                    // for a save and a load. Storage must be fetched again because each building
                    // owns its own Storage.
                    UnityEngine.Object.Destroy(site.gameObject); site = Place(args[0], resource, overlay); site.SetQueue(queue); storage = site.GetStorage(); break;
                default: Console.WriteLine("Commands: coins N, click, cancel, buy, space N, ship N, reload"); break;
            }
        }
    }

    private static void Press(string button) { OverlayManager.Instance.open?.transform.Find("OverlayMessage(Clone)/Buttons/" + button)?.GetComponent<Button>().Press(); }

    private static void Show()
    {
        UIOverlayVariable overlay = OverlayManager.Instance.open; if (overlay == null) { Console.WriteLine("No overlay open."); return; }
        Console.WriteLine("Overlay: " + overlay.title);
        foreach (Transform element in overlay.transform)
        {
            UIOverlayMessage panel = element.GetComponent<UIOverlayMessage>(); if (panel == null) { Console.WriteLine("  " + element.name); continue; }
            Button accept = panel.transform.Find("Buttons/Accept")?.GetComponent<Button>(); Console.WriteLine("  Panel: " + panel.message.Replace("\n", "\n         "));
            Console.WriteLine(accept == null ? "  No accept button" : "  Accept: " + panel.price.amount + " " + panel.price.resource + (accept.interactable ? ", enabled" : ", disabled"));
        }
        Console.WriteLine("  Focus: " + GamepadManager.Instance.selected?.name);
    }
}
