/*
 * Host-side price changes for shop visits. Each ShopInitialize rolls one discount fraction into
 * Plugin.Rebate, and every later ItemAttributes.GetValue call in the shop reads it. Each item then
 * gets that discount or becomes free, and its price is pushed to the other clients. When
 * announcing is on, a coroutine shows the percentage on the host's screen and later posts it to
 * the truck screen. Clients skip both patches and take the host's prices from the RPC.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace HumanizedShop
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID    = "quatatia.REPO.HumanizedShop";
        public const string PluginName    = "Humanized Shop";
        public const string PluginVersion = "1.1.0";

        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> FreeEnable;
        internal static ConfigEntry<int>  Probability;
        internal static ConfigEntry<bool> AnnounceDiscount;
        /// <summary>
        /// Fraction taken off prices, from 0 to 0.9. It keeps its last roll until the next host
        /// shop initialization, so GetValue calls before that use the earlier visit's value, or 0
        /// at first.
        /// </summary>
        internal static float             Rebate;

        private void Awake()
        {
            Log = Logger;

            FreeEnable = Config.Bind(
                "General", "Enable", true,
                "Whether shop items can randomly be free.");
            Probability = Config.Bind(
                "General", "Probability", 5,
                new ConfigDescription("Percent chance that each shop item is free.",
                    new AcceptableValueRange<int>(0, 100)));
            AnnounceDiscount = Config.Bind(
                "General", "AnnounceDiscount", true,
                "Announce each shop visit's discount: on the truck screen for everyone, and on the host's own screen.");

            var harmony = new Harmony(PluginGUID);
            // Only these two patch classes are applied; each finds its target through its own
            // attributes or TargetMethod.
            harmony.PatchAll(typeof(ShopInitializePatch));
            harmony.PatchAll(typeof(GetValuePatch));

            Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }
    }

    [HarmonyPatch]
    internal static class ShopInitializePatch
    {
        /// <summary>
        /// If the field is not found this stays null; Announce's loop then never sees a false flag
        /// and waits the full 60 seconds.
        /// </summary>
        private static readonly FieldInfo TruckScreenTyping =
            AccessTools.Field(typeof(TruckScreenText), "isTyping");

        private static MethodBase TargetMethod()
        {
            // The ShopInitialize overload with the most parameters.
            return AccessTools.GetDeclaredMethods(typeof(ShopManager))
                .Where(m => m.Name == "ShopInitialize")
                .OrderByDescending(m => m.GetParameters().Length)
                .First();
        }

        private static void Prefix()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer() || !SemiFunc.RunIsShop()) return;

            Plugin.Rebate = CalculateDiscount();
            // A rebate of 0.347 gives 35. Low rolls from the last band can round to 0.
            int percent = Mathf.RoundToInt(Plugin.Rebate * 100f);
            Plugin.Log.LogInfo($"Shop discount this visit: {percent}% off");

            // The coroutine runs on the ShopManager, so it stops if that object is destroyed.
            if (Plugin.AnnounceDiscount.Value && percent > 0 && ShopManager.instance != null)
                ShopManager.instance.StartCoroutine(Announce(percent));
        }

        // Waits 4 seconds before showing the discount, then waits (up to a
        // minute) for the truck screen to stop typing before posting to it.
        private static IEnumerator Announce(int percent)
        {
            yield return new WaitForSeconds(4f);

            try
            {
                SemiFunc.UIFocusText(
                    $"Shop sale: {percent}% off",
                    Color.white, Color.green, 4f);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Couldn't show the discount on screen: {e.Message}");
            }

            // Counts only the half-second polls, so the screen wait is capped near 60 seconds
            // whatever the frame rate.
            float waited = 0f;
            while (waited < 60f)
            {
                var screen = TruckScreenText.instance;
                if (screen != null)
                {
                    if (TruckScreenTyping?.GetValue(screen) is bool typing && !typing) break;
                }
                waited += 0.5f;
                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(2f);

            // Up to about 66 seconds can pass, so the shop and screen are checked again before
            // posting.
            if (TruckScreenText.instance == null || !SemiFunc.RunIsShop()) yield break;

            TruckScreenText.instance.MessageSendCustom(
                "", $"Sale today: {percent}% off everything.", 0);
        }

        /// <summary>
        /// Bands on r: under 0.03 gives 80 to 90 percent off, under 0.10 gives 70 to 80, under 0.25
        /// gives 60 to 70, and under 0.55 gives 20 to 60. Anything else gives 0 to 20.
        /// </summary>
        private static float CalculateDiscount()
        {
            float r = UnityEngine.Random.value;
            if (r < 0.03f) return 0.9f - UnityEngine.Random.value * 0.1f;
            if (r < 0.10f) return 0.8f - UnityEngine.Random.value * 0.1f;
            if (r < 0.25f) return 0.7f - UnityEngine.Random.value * 0.1f;
            if (r < 0.55f) return 0.6f - UnityEngine.Random.value * 0.4f;
            return 0.2f - UnityEngine.Random.value * 0.2f;
        }
    }

    [HarmonyPatch(typeof(ItemAttributes), "GetValue")]
    internal static class GetValuePatch
    {
        private static void Postfix(ref int ___value, Photon.Pun.PhotonView ___photonView)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer() || !SemiFunc.RunIsShop()) return;

            // Random.Range with ints excludes 100, so a chance of 5 frees about 5 in 100 items,
            // 100 frees all and 0 frees none. Otherwise 100 at 0.35 off becomes 65. The result is
            // truncated and never below 1.
            if (Plugin.FreeEnable.Value && UnityEngine.Random.Range(0, 100) < Plugin.Probability.Value)
                ___value = 0;
            else
                ___value = (int)Mathf.Max(1f, ___value * (1f - Plugin.Rebate));

            // Sends the host's final price to other clients so all players see the same number.
            // Views with ID 0 are skipped.
            if (GameManager.Multiplayer() && ___photonView != null && ___photonView.ViewID != 0)
                ___photonView.RPC("GetValueRPC", Photon.Pun.RpcTarget.Others, ___value);
        }
    }

    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID    = "HumanizedShop";
        public const string PLUGIN_NAME    = "HumanizedShop";
        public const string PLUGIN_VERSION = "1.1.0";
    }
}
