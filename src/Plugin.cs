/*
 * Adds a purchasable upgrade to certain resource camps using Harmony patches. Each camp's level
 * lives in a per-instance UpgradeState. That level is written into the save through the GetQueue
 * result when that result would otherwise be null, and is read back in SetQueue. Clicking a camp,
 * through the game's own overlay or an added CampClick, opens an overlay led by a CampPanel that
 * quotes the price and buys the next level. A transpiler routes ClickOnMarker's cargo construction
 * through CreateCargo, so the level raises the shipment, and nothing is patched unless the game
 * assembly's module id matches.
 */
using BepInEx;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.Clickable;
using SuperFantasyKingdom.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ResourceCampUpgrades
{
    [BepInPlugin(Id, "Resource Camp Upgrades", "0.1.1")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private const string Id = "calsatro.sfk.resourcecampupgrades";
        /// <summary>
        /// Compared in Awake against the game assembly's module version id, so patches apply to one
        /// exact build of that assembly.
        /// </summary>
        private static readonly Guid SupportedGame = new Guid("da6b1cd7-6dac-4d65-8647-db23f22f811b");
        private Harmony harmony;
        /// <summary>
        /// Set only after all patches succeed and cleared in OnDestroy; Camps.CanUse treats null as
        /// disabled, so a skipped or failed load turns every camp feature off.
        /// </summary>
        internal static Plugin Instance { get; private set; }

        private void Awake()
        {
            if (typeof(BuildingResourceWorld).Module.ModuleVersionId != SupportedGame) { Logger.LogWarning("Resource Camp Upgrades requires the verified Super Fantasy Kingdom 0.8.070 build."); return; }
            // If any patch throws, including CampShipment's transpiler when it finds no single
            // match, the patches already applied are removed and Instance stays null.
            try { harmony = new Harmony(Id); harmony.PatchAll(typeof(Plugin).Assembly); Instance = this; }
            catch (Exception error) { harmony?.UnpatchSelf(); Logger.LogError(error); }
        }
        internal void LogNotificationError(Exception error) { Logger.LogWarning(error); }
        private void OnDestroy() { Instance = null; harmony?.UnpatchSelf(); }
    }

    [HarmonyPatch(typeof(BuildingCity), nameof(BuildingCity.GetQueue), new Type[0])]
    internal static class WriteCampTier { private static void Postfix(BuildingCity __instance, ref List<int> __result) {
        // Only a null result is replaced, so a site that already has a queue keeps it; at level 0
        // Save also returns null, leaving the save unchanged.
        if (__result == null && __instance is BuildingResourceWorld site && Camps.IsCamp(site)) __result = Camps.State(site).Save(); } }

    [HarmonyPatch(typeof(BuildingResource), nameof(BuildingResource.SetQueue), new Type[] { typeof(List<int>) })]
    internal static class ReadCampTier { private static void Postfix(BuildingResource __instance, List<int> queue) {
        // Runs on every load of a camp, so a queue without the marker resets Level to 0.
        if (__instance is BuildingResourceWorld site && Camps.IsCamp(site)) Camps.State(site).Restore(queue); } }

    [HarmonyPatch(typeof(UIOverlayVariable), nameof(UIOverlayVariable.Generate), new Type[] { typeof(Building), typeof(List<UIBuildingOverlayElement>), typeof(string) })]
    internal static class AppendCampPanel { private static void Prefix(Building building, ref List<UIBuildingOverlayElement> elements) {
        if (!(building is BuildingResourceWorld site) || !Camps.CanUse(site)) return;
        // Copies the list instead of editing it, so the caller's list is not changed.
        elements = elements == null ? new List<UIBuildingOverlayElement>() : new List<UIBuildingOverlayElement>(elements);
        // Drops a leading element only when its type is exactly UIBuildingOverlayElementLocalized,
        // then puts the camp panel first.
        if (elements.Count > 0 && elements[0]?.GetType() == typeof(UIBuildingOverlayElementLocalized)) elements.RemoveAt(0);
        elements.Insert(0, new CampPanel()); } }

    internal sealed class CampPanel : UIBuildingOverlayElement
    {
        public override GameObject Draw(Building building)
        {
            // Instantiates the overlay message prefab under the overlay selection, then disables
            // its background and fitter and clears its padding.
            BuildingResourceWorld site = (BuildingResourceWorld)building; UIOverlayMessage panel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/OverlayMessage"), GetOverlaySelection()).GetComponent<UIOverlayMessage>();
            panel.GetComponent<Image>().enabled = false; panel.GetComponent<ContentSizeFitter>().enabled = false; panel.GetComponent<VerticalLayoutGroup>().padding = new RectOffset();
            Render(panel, site); return null;
        }
        private static void Render(UIOverlayMessage panel, BuildingResourceWorld site)
        {
            // Builds the text from the current level and wires the buttons; after a failed
            // purchase it runs again so the text and button state follow the new coin count.
            UpgradeState state = Camps.State(site); int level = state.Level; ResourceData resource = RaceManager.Instance.GetResourceData(site.GetResource()); string icon = "<sprite name=" + resource.icon.name + ">";
            string payout = "Morning shipment  " + UpgradeState.Payout(level) + " " + icon, camp = "Camp level " + state.CampLevel + "/" + UpgradeState.MaxCampLevel;
            Button cancel = panel.transform.Find("Buttons/Cancel").GetComponent<Button>(); panel.SetCancel("", delegate { OverlayManager.Instance.Cancel(true); });
            if (level == UpgradeState.Maximum) { panel.SetMessage("<color=#FFF0D4>" + camp + " (Max level)\n" + payout + "</color>"); panel.RemoveAccept(); GamepadManager.Instance.SetGameObjectToSelect(cancel.gameObject, true); return; }
            // Priced for the current level: level 0 costs 8, level 1 costs 16, level 2 costs 32.
            ResourceAmount price = new ResourceAmount(ResourceType.Gold, UpgradeState.Price(level)); bool enough = ResourceManager.Instance.GetCoins() >= price.amount;
            panel.SetMessage("<color=#FFF0D4>" + camp + "\n" + payout + "\nAfter upgrade  " + (UpgradeState.Payout(level + 1) + " " + icon) + (enough ? "" : "\nNot enough coins") + "</color>");
            // The delegate ignores clicks once the panel is destroyed or hidden, and passes the
            // level captured at render time, which TryBuy refuses if Level has since changed, so a
            // stale panel cannot buy twice.
            Button buy = panel.SetAccept(price, delegate { if (panel == null || !panel.gameObject.activeInHierarchy) return; if (Camps.TryPurchase(site, level)) OverlayManager.Instance.Confirm(); else if (Camps.CanUse(site)) Render(panel, site); }, true); buy.interactable = enough;
            GamepadManager.Instance.SetGameObjectToSelect((enough ? buy : cancel).gameObject, true);
        }
    }

    [HarmonyPatch(typeof(BuildingResourceWorld), nameof(BuildingResourceWorld.Start), new Type[0])]
    internal static class AddMissingCampClick { private static void Postfix(BuildingResourceWorld __instance) {
        // Adds the handler only to camps with no overlay component and no CampClick yet, so
        // repeated Start calls do not stack handlers.
        if (Camps.IsCamp(__instance) && __instance.GetComponent<UIBuildingOverlay>() == null && __instance.GetComponent<CampClick>() == null) __instance.gameObject.AddComponent<CampClick>(); } }

    public sealed class CampClick : ClickableSprite
    {
        private BuildingResourceWorld site;
        /// <summary>
        /// Fields are set before base.Awake runs; a missing "Click" child leaves boxCollider2D
        /// null, so IsInteractable stays false.
        /// </summary>
        protected override void Awake() { site = GetComponent<BuildingResourceWorld>(); boxCollider2D = transform.Find("Click")?.GetComponent<BoxCollider2D>(); doNotHighlight = true; base.Awake(); }
        public override bool IsInteractable() { return Camps.CanUse(site) && boxCollider2D != null && base.IsInteractable(); }
        /// <summary>
        /// Opens the overlay with an empty element list, which AppendCampPanel's prefix then fills
        /// with the camp panel.
        /// </summary>
        public override void OnClick() { if (IsInteractable() && !SpellManager.Instance.IsAtCasting() && !FaithManager.Instance.IsInWorshipperMode() && !FaithManager.Instance.IsInExtraSpecialistMode()) OverlayManager.Instance.OverlayVariable(site, new List<UIBuildingOverlayElement>(), site.GetTitle()); }
    }

    [HarmonyPatch(typeof(BuildingResourceWorld), nameof(BuildingResourceWorld.ClickOnMarker), new Type[0])]
    internal static class CampShipment
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = instructions.ToList(); var constructor = AccessTools.Constructor(typeof(ResourceAmount), new Type[] { typeof(ResourceType), typeof(int) });
            // Zero or several matches throw, which makes Awake undo every patch.
            List<CodeInstruction> matches = code.Where(instruction => instruction.opcode == OpCodes.Newobj && Equals(instruction.operand, constructor)).ToList(); if (matches.Count != 1) throw new InvalidOperationException("The native camp shipment must construct exactly one cargo amount.");
            // The constructor becomes ldarg_0, pushing the site after the resource and amount
            // already on the stack; the inserted CreateCargo call consumes all three in that order
            // and leaves a ResourceAmount where the constructor's result was.
            CodeInstruction newObject = matches[0]; int index = code.IndexOf(newObject); newObject.opcode = OpCodes.Ldarg_0; newObject.operand = null; code.Insert(index + 1, CodeInstruction.Call(typeof(CampShipment), nameof(CreateCargo)));
            return code; }
        /// <summary>
        /// Only cargo of the camp's own resource is changed; other resources keep their native
        /// amount.
        /// </summary>
        private static ResourceAmount CreateCargo(ResourceType resource, int amount, BuildingResourceWorld site) { if (Camps.IsCamp(site) && resource == site.GetResource()) amount = Camps.State(site).Shipment(amount, site.GetStorage().GetStorageSpace(resource)); return new ResourceAmount(resource, amount); }
    }

    internal static class Camps
    {
        /// <summary>
        /// Keyed by instance, so a level lives as long as its site object; State creates entries on
        /// first access.
        /// </summary>
        private static readonly ConditionalWeakTable<BuildingResourceWorld, UpgradeState> States = new ConditionalWeakTable<BuildingResourceWorld, UpgradeState>();
        internal static UpgradeState State(BuildingResourceWorld site) { return States.GetValue(site, _ => new UpgradeState()); }
        internal static bool IsCamp(BuildingResourceWorld site)
        {
            // Unity appends "(Clone)" to instantiated objects, so that suffix is removed before
            // matching; each name counts as a camp only with its listed resource.
            if (site == null) return false; string name = site.name; if (name.EndsWith("(Clone)", StringComparison.Ordinal)) name = name.Substring(0, name.Length - "(Clone)".Length).TrimEnd();
            switch (name) { case "HumanFarmOutside": case "UndeadSewageOutside": return site.GetResource() == ResourceType.Food;
                case "HumanLumberyardOutside": case "UndeadBoneyardOutside": return site.GetResource() == ResourceType.Wood;
                case "UndeadQuarryOutside": case "HumanQuarryOutside": return site.GetResource() == ResourceType.Stone;
                case "UndeadBloodOutside": case "HumanGoldMineOutside": return site.GetResource() == ResourceType.GoldOre; default: return false; }
        }
        /// <summary>
        /// Also requires Plugin.Instance, so nothing works when patching was skipped or failed.
        /// </summary>
        internal static bool CanUse(BuildingResourceWorld site) { return Plugin.Instance != null && GameManager.Instance != null && GameManager.Instance.IsGameLoaded() && IsCamp(site) && site.isActiveAndEnabled && !site.ShouldRemove(); }
        internal static bool TryPurchase(BuildingResourceWorld site, int quotedLevel)
        {
            if (!CanUse(site) || ResourceManager.Instance == null) return false; ResourceManager manager = ResourceManager.Instance;
            // Coins are deducted only after TryBuy has raised the level.
            if (!State(site).TryBuy(quotedLevel, manager.GetCoins(), true, out int remaining)) return false; manager.SetCoins(remaining);
            // A failing change notification is logged but the purchase still counts, since coins
            // and level are already updated.
            try { manager.ResourceAmountChanged(ResourceType.Gold); } catch (Exception error) { Plugin.Instance?.LogNotificationError(error); }
            return true; }
    }

    internal sealed class UpgradeState
    {
        /// <summary>
        /// Prices has one entry per purchasable level, so Price of Maximum or above is 0 and TryBuy
        /// refuses it.
        /// </summary>
        internal const int Maximum = 3, MaxCampLevel = 4; private const int QueueMarker = 1380144385; private static readonly int[] Prices = new int[] { 8, 16, 32 };
        internal int Level { get; private set; }
        internal int CampLevel { get { return Level + 1; } }
        internal static int Price(int level) { return level >= 0 && level < Maximum ? Prices[level] : 0; }
        /// <summary>
        /// Clamped to 0..Maximum: level 0 gives 1, level 3 gives 4.
        /// </summary>
        internal static int Payout(int level) { return 1 + Math.Max(0, Math.Min(level, Maximum)); }
        internal bool TryBuy(int quotedLevel, int coins, bool unlocked, out int remainingCoins) { remainingCoins = coins; int cost = Price(quotedLevel); if (!unlocked || quotedLevel != Level || cost == 0 || coins < cost) return false; remainingCoins = coins - cost; Level++; return true; }
        internal List<int> Save() { return Level == 0 ? null : new List<int> { QueueMarker, Level }; }
        /// <summary>
        /// Accepts only a two-item list with the marker and a level from 1 to Maximum; anything
        /// else, null included, resets Level to 0.
        /// </summary>
        internal void Restore(List<int> queue) { Level = queue != null && queue.Count == 2 && queue[0] == QueueMarker && queue[1] > 0 && queue[1] <= Maximum ? queue[1] : 0; }
        internal int Shipment(int nativeAmount, int capacity)
        {
            // The bonus applies to every shipment.
            if (nativeAmount <= 0) return nativeAmount;
            // The bonus is Level but never goes past capacity: native 5, capacity 7, Level 3 gives
            // 5 + min(3, 2) = 7; native 7 or more gets no bonus.
            int bonus = nativeAmount < capacity ? Math.Min(Level, capacity - nativeAmount) : 0; return nativeAmount + bonus;
        }
    }
}
