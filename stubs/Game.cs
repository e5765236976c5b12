// Stand-in for the game's own classes: state the host side sets, and screens on the console.
using System;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    public static bool IsHost, InShop;
    /// <summary>
    /// This reads only the IsHost flag, so a non-host in single player gets false here, where the
    /// game answers true.
    /// </summary>
    public static bool IsMasterClientOrSingleplayer() => IsHost;
    public static bool RunIsShop() => InShop;
    public static void UIFocusText(string message, Color color, Color flashColor, float time) =>
        Console.WriteLine($"[Screen] {message}");
}

public static class GameManager
{
    public static bool IsMultiplayer;
    public static bool Multiplayer() => IsMultiplayer;
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShopInitialize() { }
}

public class ItemAttributes : MonoBehaviour
{
    public int basePrice, value;
    public PhotonView photonView;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetValue() => value = basePrice;
}

public class TruckScreenText : MonoBehaviour
{
    public static TruckScreenText instance;
    public bool isTyping;
    public void MessageSendCustom(string playerName, string message, int type) =>
        Console.WriteLine($"[Truck screen] {message}");
}
