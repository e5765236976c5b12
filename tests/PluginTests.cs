/*
 * Checks the plug-in against the stubs, reading results from shared static state and console text.
 * The static constructor writes the config file and calls the private Awake once, and each fact's
 * constructor resets the flags and settings that the facts change. Output captures console writes,
 * and Advance steps the engine clock in half-second frames so timed announcements can be checked.
 */
using System;
using System.IO;
using System.Reflection;
using HumanizedShop;
using Photon.Pun;
using UnityEngine;
using Xunit;

// One class, so one collection: the plug-in is loaded once, as the loader does, and patched once.
public class PluginTests
{
    /// <summary>
    /// Holds the settings as Awake bound them, kept before the instance constructor overwrites
    /// them.
    /// </summary>
    private static readonly (bool, int, bool) Loaded;

    static PluginTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // The file name must match the plug-in's GUID, since the stub reads
        // BepInEx/config/<GUID>.cfg. Only Probability is set, so the other settings keep their
        // defaults.
        File.WriteAllText("BepInEx/config/quatatia.REPO.HumanizedShop.cfg", "[General]\nProbability = 0\n");
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
        Loaded = (Plugin.FreeEnable.Value, Plugin.Probability.Value, Plugin.AnnounceDiscount.Value);
    }

    public PluginTests()
    {
        SemiFunc.IsHost = SemiFunc.InShop = Plugin.FreeEnable.Value = true;
        GameManager.IsMultiplayer = Plugin.AnnounceDiscount.Value = false;
        Plugin.Probability.Value = 0;
        ShopManager.instance = new ShopManager();
        TruckScreenText.instance = new TruckScreenText();
    }

    private static string Output(Action action)
    {
        var writer = new StringWriter();
        Console.SetOut(writer);
        action();
        return writer.ToString().Trim();
    }

    /// <summary>
    /// Runs one frame for each started half second: 3.5 gives frames at t = 0 to 3.0, seven in all,
    /// and 1.2 gives three frames, so 1.5 seconds.
    /// </summary>
    private static string Advance(float seconds) => Output(() =>
    {
        for (float t = 0f; t < seconds; t += 0.5f) EngineClock.Advance(0.5f);
    });

    /// <summary>
    /// Reopens the shop until the rounded percent is not 0, so an announcement has a sale to show.
    /// </summary>
    private static int OpenShopWithSale()
    {
        do Output(ShopManager.instance.ShopInitialize);
        while (Mathf.RoundToInt(Plugin.Rebate * 100f) == 0);
        return Mathf.RoundToInt(Plugin.Rebate * 100f);
    }

    /// <summary>
    /// The stub's GetValue only copies basePrice, so any other price comes from the loaded plug-in.
    /// </summary>
    private static int Price(int basePrice, int viewID = 0)
    {
        var item = new ItemAttributes { basePrice = basePrice, photonView = new PhotonView { ViewID = viewID } };
        item.GetValue();
        return item.value;
    }

    [Fact]
    public void Awake_BindsDefaultsAndFileValues() => Assert.Equal((true, 0, true), Loaded);

    [Fact]
    public void ShopVisit_RollsRebateOnHostInShopOnly()
    {
        string output = Output(ShopManager.instance.ShopInitialize);
        Assert.InRange(Plugin.Rebate, 0f, 0.9f);
        Assert.EndsWith($"Shop discount this visit: {Mathf.RoundToInt(Plugin.Rebate * 100f)}% off", output);

        foreach (var (host, inShop) in new[] { (false, true), (true, false) })
        {
            (SemiFunc.IsHost, SemiFunc.InShop, Plugin.Rebate) = (host, inShop, 0.1f);
            Output(ShopManager.instance.ShopInitialize);
            Assert.Equal(0.1f, Plugin.Rebate);
        }
    }

    [Fact]
    public void DiscountBands_ComeOutNearTheirShares()
    {
        var counts = new double[5];
        Output(() =>
        {
            for (int i = 0; i < 50000; i++)
            {
                ShopManager.instance.ShopInitialize();
                // FindIndex takes the first floor the rebate reaches, so 0.65 counts in band 2 and
                // 0.1 in band 4.
                counts[Array.FindIndex(new[] { 0.8f, 0.7f, 0.6f, 0.2f, 0f }, f => Plugin.Rebate >= f)]++;
            }
        });
        var shares = new[] { 0.03, 0.07, 0.15, 0.30, 0.45 };
        // Each band must land within 1.5 points of its share, and the shares add to 1.
        for (int band = 0; band < 5; band++) Assert.InRange(counts[band] / 50000 - shares[band], -0.015, 0.015);
    }

    [Fact]
    public void Pricing_FreeByChanceElseDiscountedTruncatedAtLeastOne()
    {
        Plugin.Rebate = 0.25f;
        // 98 × 0.75 = 73.5 gives 73, so prices are cut down, not rounded, and 5 × 0.1 = 0.5 then
        // gives the floor of 1.
        Assert.Equal(73, Price(98));
        Plugin.Rebate = 0.9f;
        Assert.Equal(1, Price(5));
        Plugin.Probability.Value = 100;
        for (int i = 0; i < 20; i++) Assert.Equal(0, Price(98));
        Plugin.FreeEnable.Value = false;
        // With free items off, even a chance of 100 gives no free item: 98 × 0.1 = 9.8 gives 9.
        Assert.Equal(9, Price(98));
        SemiFunc.IsHost = false;
        Assert.Equal(98, Price(98));
    }

    [Fact]
    public void PriceSync_SendsFinalPriceToOthersInMultiplayerFromNonZeroViews()
    {
        Plugin.Rebate = 0.5f;
        Assert.Equal("", Output(() => Price(100, 7)));
        GameManager.IsMultiplayer = true;
        // Only multiplayer with a nonzero view sends the final price, here 100 at half off.
        Assert.Equal("[RPC] view 7: GetValueRPC to Others (50)", Output(() => Price(100, 7)));
        Assert.Equal("", Output(() => Price(100, 0)));
    }

    [Fact]
    public void Announcement_OnScreenAfterFourSecondsOnTruckTwoAfterTyping()
    {
        Plugin.AnnounceDiscount.Value = TruckScreenText.instance.isTyping = true;
        int percent = OpenShopWithSale();
        Assert.Equal("", Advance(3.5f));
        Assert.Equal($"[Screen] Shop sale: {percent}% off", Advance(0.5f));
        Assert.Equal("", Advance(10f));
        TruckScreenText.instance.isTyping = false;
        // Nothing comes while the truck is typing, or for 1.5 seconds after it stops.
        Assert.Equal("", Advance(1.5f));
        Assert.Equal($"[Truck screen] Sale today: {percent}% off everything.", Advance(60f));
    }

    [Fact]
    public void Announcement_NoTruckMessageAfterShopEndsAndNoneWhenTurnedOff()
    {
        Plugin.AnnounceDiscount.Value = true;
        OpenShopWithSale();
        Assert.StartsWith("[Screen]", Advance(4f));
        // Leaving the shop before the truck message keeps that message from coming.
        SemiFunc.InShop = false;
        Assert.Equal("", Advance(70f));

        (SemiFunc.InShop, Plugin.AnnounceDiscount.Value) = (true, false);
        OpenShopWithSale();
        Assert.Equal("", Advance(70f));
    }
}
