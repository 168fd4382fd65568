/*
 * Tests the ResourceCampUpgrades plug-in against the stub game. Each test starts with fresh
 * manager singletons and a loader object carrying Plugin, and builds its buildings with
 * Program.Place. The helpers raise a farm camp's level through Camps.State, click the camp to
 * fetch the plug-in's panel from the open overlay, and ship a marker load to read what reached
 * storage.
 */
using System.Collections.Generic;
using ResourceCampUpgrades;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.Clickable;
using SuperFantasyKingdom.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Harmony's patches are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class JobTests : System.IDisposable
{
    /// <summary>
    /// This value is the first entry of the queue the plug-in reports for a camp without a
    /// production queue; the level follows it.
    /// </summary>
    private const int Marker = 1380144385;
    private readonly GameObject loader = new GameObject("BepInEx");
    public JobTests() { GameManager.Instance = new GameManager { loaded = true }; ResourceManager.Instance = new ResourceManager(); OverlayManager.Instance = new OverlayManager(); SpellManager.Instance = new SpellManager(); loader.AddComponent<Plugin>(); }
    public void Dispose() { Object.Destroy(loader); }

    /// <summary>
    /// Buys levels 0 to levels-1 one at a time, so Farm(3) is at the top level, where a further
    /// TryBuy fails. The site holds Food, the resource for which the tests show a panel.
    /// </summary>
    private static BuildingResourceWorld Farm(int levels = 0, string prefab = "HumanFarmOutside", bool overlay = false) { BuildingResourceWorld site = Program.Place(prefab, ResourceType.Food, overlay); for (int level = 0; level < levels; level++) Camps.State(site).TryBuy(level, 100, true, out _); return site; }
    /// <summary>
    /// Returns null when the building has no ClickableSprite, when no overlay opens, or when the
    /// open overlay holds no OverlayMessage(Clone). So a game overlay without the panel still
    /// counts as no panel.
    /// </summary>
    private static UIOverlayMessage Click(BuildingResourceWorld site) { site.GetComponent<ClickableSprite>()?.OnClick(); return OverlayManager.Instance.open?.transform.Find("OverlayMessage(Clone)")?.GetComponent<UIOverlayMessage>(); }
    private static Button Accept(UIOverlayMessage panel) => panel.transform.Find("Buttons/Accept")?.GetComponent<Button>();
    /// <summary>
    /// Clears the stock first so the return is this shipment alone. The stub's Storage.Add never
    /// caps stock by space, so anything above ready comes from the plug-in.
    /// </summary>
    private static int Ship(BuildingResourceWorld site, int space, int ready) { Storage storage = site.GetStorage(); storage.stock.Remove(site.resource); storage.space[site.resource] = space; site.ready = ready; site.ClickOnMarker(); return storage.stock[site.resource]; }

    [Fact]
    public void LoadPatchesCampsUntilDestroyed()
    {
        Assert.NotNull(Farm().GetComponent<CampClick>()); Assert.Null(Farm(0, "HumanBarracks").GetComponent<CampClick>());
        Object.Destroy(loader); Assert.Null(Plugin.Instance); Assert.Null(Farm().GetComponent<CampClick>());
    }

    [Fact]
    public void ClickOpensCampPanelAndCancelClosesIt()
    {
        ResourceManager.Instance.SetCoins(20); UIOverlayMessage panel = Click(Farm());
        Assert.Equal("<color=#FFF0D4>Camp level 1/4\nMorning shipment  1 <sprite name=Food>\nAfter upgrade  2 <sprite name=Food></color>", panel.message);
        Assert.Equal(8, panel.price.amount); Assert.True(Accept(panel).interactable); Assert.Same(Accept(panel).gameObject, GamepadManager.Instance.selected);
        panel.transform.Find("Buttons/Cancel").GetComponent<Button>().Press(); Assert.Null(OverlayManager.Instance.open);
    }

    [Fact]
    public void PanelReplacesLeadingTextAndWarnsOfTooFewCoins()
    {
        BuildingResourceWorld site = Farm(0, "HumanFarmOutside", true); List<UIBuildingOverlayElement> own = site.GetComponent<UIBuildingOverlay>().elements;
        UIOverlayMessage panel = Click(site); List<string> drawn = new List<string>(); foreach (Transform element in OverlayManager.Instance.open.transform) drawn.Add(element.name);
        // The overlay's leading text element is drawn as the panel while "Text: workers" stays.
        // The building's own element list still holds both entries.
        Assert.Equal(new[] { "OverlayMessage(Clone)", "Text: workers" }, drawn); Assert.Equal(2, own.Count);
        Assert.EndsWith("\nNot enough coins</color>", panel.message); Assert.False(Accept(panel).interactable); Assert.Equal("Cancel", GamepadManager.Instance.selected.name);
    }

    [Fact]
    public void NoPanelForOtherBuildingsOrDuringSpells()
    {
        Assert.Null(Click(Program.Place("HumanFarmOutside", ResourceType.Wood))); Assert.Null(Click(Farm(0, "HumanBarracks", true)));
        SpellManager.Instance.casting = true; Assert.Null(Click(Farm()));
    }

    [Fact]
    public void AcceptBuysTheUpgrade()
    {
        BuildingResourceWorld site = Farm(); ResourceManager.Instance.SetCoins(20); Accept(Click(site)).Press();
        Assert.Equal(12, ResourceManager.Instance.GetCoins()); Assert.Equal(1, Camps.State(site).Level); Assert.Null(OverlayManager.Instance.open);
    }

    [Fact]
    public void StalePanelOrTooFewCoinsBuyNothingAndTopLevelHasNoPrice()
    {
        // The panel is opened at level 0, and then level 0 is bought directly (100 coins to 92),
        // so the panel offers a level that is already bought.
        BuildingResourceWorld site = Farm(); ResourceManager.Instance.SetCoins(100); UIOverlayMessage panel = Click(site); Assert.True(Camps.TryPurchase(site, 0));
        Accept(panel).Press(); Assert.Equal(92, ResourceManager.Instance.GetCoins()); Assert.StartsWith("<color=#FFF0D4>Camp level 2/4", panel.message);
        ResourceManager.Instance.SetCoins(10); Accept(panel).Press(); Assert.Equal(10, ResourceManager.Instance.GetCoins()); Assert.EndsWith("Not enough coins</color>", panel.message);
        site = Farm(3); Assert.False(Camps.State(site).TryBuy(3, 100, true, out _)); panel = Click(site);
        Assert.Contains("(Max level)", panel.message); Assert.Null(Accept(panel)); Assert.Equal("Cancel", GamepadManager.Instance.selected.name);
    }

    [Fact]
    public void MarkerShipsLevelBonusEachTimeCappedBySpace()
    {
        // At level 3, 5 ready with room for 7 delivers 7 both times. The bonus is capped by space
        // and is paid on every shipment.
        BuildingResourceWorld site = Farm(3); Assert.Equal(7, Ship(site, 7, 5)); Assert.Equal(7, Ship(site, 7, 5));
    }

    [Theory]
    [InlineData("HumanFarmOutside", 5, 5)]
    [InlineData("HumanFarmOutside", 4, 6)]
    [InlineData("HumanBarracks", 9, 4)]
    public void NoBonusAtCapacityOrForOtherBuildings(string prefab, int space, int ready)
    {
        // Space 5 for 5 ready leaves no room, 4 for 6 is already over (the stub stores all 6), and
        // a barracks gets no bonus; each delivers exactly ready.
        Assert.Equal(ready, Ship(Farm(3, prefab), space, ready));
    }

    [Fact]
    public void QueueCarriesLevelThroughSaveAndLoad()
    {
        List<int> queue = Farm(2).GetQueue(); Assert.Equal(new[] { Marker, 2 }, queue);
        BuildingResourceWorld loaded = Farm(); loaded.SetQueue(queue); Assert.Equal(2, Camps.State(loaded).Level);
        Assert.Null(Farm().GetQueue()); BuildingResourceWorld producing = Farm(2); producing.queue = new List<int> { 7 }; Assert.Equal(new[] { 7 }, producing.GetQueue());
    }

    [Theory]
    [InlineData(5, 2)]
    [InlineData(Marker)]
    [InlineData(Marker, 4)]
    [InlineData(Marker, 0)]
    public void ForeignOrBrokenQueueRestoresLevelZero(params int[] queue)
    {
        // A level 1 camp falls back to 0 for a queue without the marker, without a level, with
        // level 4 past the top level 3, or with level 0.
        BuildingResourceWorld site = Farm(1); site.SetQueue(new List<int>(queue)); Assert.Equal(0, Camps.State(site).Level);
    }
}
