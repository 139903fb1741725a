/*
 * Boots the mod under BepInEx with a Jotunn dependency, keeps its logger in a static field, and
 * delays tent registration until Jotunn reports that vanilla prefabs are available.
 */
using BepInEx;
using BepInEx.Logging;
using Jotunn.Managers;

namespace CyvoNex
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.catosvalheim.cyvonex";
        public const string NAME = "CyvoNex";
        public const string VERSION = "0.1.0";
        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            PrefabManager.OnVanillaPrefabsAvailable += TentPiece.Register;
            Log.LogInfo(NAME + " " + VERSION + " loaded; waiting for vanilla prefabs");
        }

        private void OnDestroy()
        {
            // Unhooks the static handler so it cannot fire for a destroyed plugin instance.
            PrefabManager.OnVanillaPrefabsAvailable -= TentPiece.Register;
        }
    }
}
