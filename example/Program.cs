// The host's part: loads the plug-in, opens the shop, prices the items and runs 70 seconds of frames.
using System;
using System.Linq;
using System.Reflection;
using HumanizedShop;
using Photon.Pun;
using UnityEngine;

// Runs the plug-in by hand: Awake is called by reflection, the stub flags come from the arguments,
// and the shop opens once. Each base price is printed after GetValue, then 140 half-second frames
// give 70 seconds for any waiting coroutines.
typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);

SemiFunc.IsHost = !args.Contains("--client");
SemiFunc.InShop = true;
GameManager.IsMultiplayer = args.Contains("--multiplayer");
ShopManager.instance = new ShopManager();
TruckScreenText.instance = new TruckScreenText { isTyping = true };
ShopManager.instance.ShopInitialize();

// Every argument not starting with -- is a base price, and int.Parse throws on text that is not a
// number.
int[] prices = args.Where(a => !a.StartsWith("--")).Select(int.Parse).ToArray();
if (prices.Length == 0) prices = [100, 250, 1000, 4000];
for (int i = 0; i < prices.Length; i++)
{
    var item = new ItemAttributes { basePrice = prices[i], photonView = new PhotonView() };
    if (GameManager.IsMultiplayer) item.photonView.ViewID = i + 1;
    item.GetValue();
    Console.WriteLine($"Item {i + 1}: base price {prices[i]}, price {item.value}");
}

for (int frame = 0; frame < 140; frame++)
{
    TruckScreenText.instance.isTyping = frame < 20;
    EngineClock.Advance(0.5f);
}
