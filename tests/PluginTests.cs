/*
 * Tests the CyvoNex plugin by loading it as BepInEx would, firing Jotunn's vanilla-prefabs event
 * and reading back the registered pieces and the captured console output. Each test calls Load
 * first, which points Console at a per-test writer, clears the static state that outlives a test
 * (TentPiece's _registered flag, the piece list and the prefab cache) and adds a Plugin component,
 * whose Awake runs inside AddComponent. After each test xUnit calls Dispose, which hands the
 * plugin to Destroy and so, in the stub, sends it OnDestroy.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CyvoNex;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

public class PluginTests : IDisposable
{
    /// <summary>
    /// Looked up by name so that Field can reach its non-public static fields.
    /// </summary>
    private static readonly Type TentPiece = typeof(Plugin).Assembly.GetType("CyvoNex.TentPiece");
    /// <summary>
    /// Receives everything the plugin's log source writes, because Load redirects Console.Out here.
    /// </summary>
    private readonly StringWriter _log = new StringWriter();
    private Plugin _plugin;

    // Loads the plugin as BepInEx does, with a fresh TentPiece and the given vanilla prefabs.
    private Plugin Load(params string[] prefabNames)
    {
        Console.SetOut(_log);
        // Static, so it would otherwise keep whatever registration state an earlier test left.
        Field("_registered").SetValue(null, false);
        PieceManager.Instance.Pieces.Clear();
        PrefabManager.Cache.Prefabs.Clear();
        foreach (string name in prefabNames) AddPrefab(name);
        // The stub's AddComponent sends Awake, so the plugin starts up right here.
        return _plugin = new GameObject("BepInEx").AddComponent<Plugin>();
    }

    private static GameObject AddPrefab(string name)
    {
        GameObject prefab = new GameObject(name);
        // A Piece and one Renderer, so a copied floor has a removable flag to set and a renderer
        // that can be turned off.
        prefab.AddComponent<Piece>();
        prefab.AddComponent<Renderer>();
        PrefabManager.Cache.Prefabs[name] = prefab;
        return prefab;
    }

    /// <summary>
    /// Gives null for a field that does not exist, so a wrong name fails the test at SetValue.
    /// </summary>
    private static FieldInfo Field(string name) => TentPiece.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    public void Dispose() => UnityEngine.Object.Destroy(_plugin);

    [Fact]
    public void LoadRegistersTheFourTentsOnce()
    {
        Load();
        // Added after Load but before the event, so the floor is in the cache only when the event
        // fires.
        GameObject floor = AddPrefab("piece_wood_floor");
        Assert.Contains("CyvoNex 0.1.0 loaded; waiting for vanilla prefabs", _log.ToString());
        // Fired twice; expecting exactly four pieces shows that the second event adds nothing.
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        PrefabManager.InvokeOnVanillaPrefabsAvailable();

        var pieces = PieceManager.Instance.Pieces;
        Assert.Equal(new[] { "catostent_market_01", "catostent_market_02", "catostent_market_props_01", "catostent_market_props_02" },
            pieces.Select(p => p.PiecePrefab.name));
        // Index 2 is the first props tent in registration order.
        var piece = pieces[2];
        Assert.Equal("Hammer/CyvoNex/Market Tent Props 01/ZenvovikTent_Market_Props_01_Visual_Icon",
            $"{piece.PieceConfig.PieceTable}/{piece.PieceConfig.Category}/{piece.PieceConfig.Name}/{piece.PieceConfig.Icon.name}");
        Assert.Equal("20 Wood,6 DeerHide,4 FineWood", string.Join(",", piece.PieceConfig.Requirements.Select(r => $"{r.Amount} {r.Item}")));
        Assert.True(piece.PiecePrefab.GetComponent<Piece>().m_canBeRemoved);
        // The search covers the clone's whole hierarchy, so a single enabled renderer means the
        // copied floor renderer was switched off and only the bundle visual shows.
        Renderer shown = Assert.Single(piece.PiecePrefab.GetComponentsInChildren<Renderer>(true), r => r.enabled);
        Assert.Equal("ZenvovikTent_Market_Props_01_Visual", shown.gameObject.name);
        // The vanilla floor itself stays as it was.
        Assert.True(Assert.Single(floor.GetComponentsInChildren<Renderer>(true)).enabled);
        // Copy clones components with MemberwiseClone, so setting the flag on the clone leaves
        // this one false.
        Assert.False(floor.GetComponent<Piece>().m_canBeRemoved);
    }

    [Fact]
    public void UnloadedPluginRegistersNothing()
    {
        // The plugin is destroyed before the event, so even with a floor present nothing may be
        // registered.
        UnityEngine.Object.Destroy(Load("piece_wood_floor"));
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        Assert.Empty(PieceManager.Instance.Pieces);
    }

    [Fact]
    public void TheFirstFloorCandidateFoundIsCopied()
    {
        // wood_floor is given last yet expected, so the pick follows TentPiece's own candidate
        // order, not the cache's.
        Load("stone_floor", "piece_stone_floor", "wood_floor");
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        Assert.Contains("using neutral vanilla build-piece prefab 'wood_floor'", _log.ToString());
    }

    [Fact]
    public void NoFloorPieceIsLoggedAndNotRetried()
    {
        Load();
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        // The floor now exists, yet the second event must still add nothing.
        AddPrefab("piece_wood_floor");
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        Assert.Contains("[Error: CyvoNex] CyvoNex: none of the neutral build-piece candidates were found", _log.ToString());
        Assert.Empty(PieceManager.Instance.Pieces);
    }

    [Fact]
    public void AMissingIconSkipsOnlyThatTent()
    {
        Load("wood_floor");
        // A text bundle as the stub reads it, listing both visuals but the icon Sprite only for
        // the second tent.
        Field("_bundle").SetValue(null, AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(
            "GameObject ZenvovikTent_Market_01_Visual\nGameObject ZenvovikTent_Market_02_Visual\nSprite ZenvovikTent_Market_02_Visual_Icon")));
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        // Static, so it is cleared at once to keep it from reaching later tests.
        Field("_bundle").SetValue(null, null);
        Assert.Equal("catostent_market_02", Assert.Single(PieceManager.Instance.Pieces).PiecePrefab.name);
        Assert.Contains("missing visual or icon for catostent_market_01", _log.ToString());
    }
}
