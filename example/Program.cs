// Plays the host's part: the game's prefabs, BepInEx loading the plugin and Jotunn's event.
using System;
using System.Linq;
using CyvoNex;
using Jotunn.Managers;
using UnityEngine;

// The game's part: a vanilla prefab for each name given.
foreach (string prefabName in args)
{
    GameObject prefab = new GameObject(prefabName);
    prefab.AddComponent<Piece>();
    prefab.AddComponent<Renderer>();
    PrefabManager.Cache.Prefabs[prefabName] = prefab;
}

Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
PrefabManager.InvokeOnVanillaPrefabsAvailable();

foreach (var piece in PieceManager.Instance.Pieces)
{
    var config = piece.PieceConfig;
    var showing = piece.PiecePrefab.GetComponentsInChildren<Renderer>(true).Where(r => r.enabled).Select(r => r.gameObject.name);
    Console.WriteLine($"{config.PieceTable}/{config.Category} {piece.PiecePrefab.name} '{config.Name}' icon {config.Icon.name}, " +
                      $"showing {string.Join(", ", showing)}, removable {piece.PiecePrefab.GetComponent<Piece>().m_canBeRemoved}, costs " +
                      string.Join(", ", config.Requirements.Select(r => r.Amount + " " + r.Item)));
}

UnityEngine.Object.Destroy(plugin);
