// Stand-in for the game's world services: the map (MapManager), the main camera (MainCam), the
// game clock (TimeHandler), screen shake (GamefeelManager, a no-op) and the sorting layers.
using UnityEngine;

public class Map : MonoBehaviour { }

public class MapWrapper { public Map Map; }

public class MapManager : MonoBehaviour {
    public static MapManager instance;
    public MapWrapper currentMap = new MapWrapper();
    private void Awake() { instance = this; }
}

public class MainCam : MonoBehaviour {
    public static MainCam instance;
    public Camera cam;
    private void Awake() { instance = this; }
}

public class TimeHandler : MonoBehaviour {
    public static float deltaTime => Time.deltaTime * timeScale;
    public static float timeScale = 1f;
}

public static class GamefeelManager {
    public static void GameFeel(Vector2 force) { }
}

namespace UnityEngine {
    public static class SortingLayer {
        public static int NameToID(string name) => name == "Default" ? 0 : name.GetHashCode() & 0x7fff;
    }
}
