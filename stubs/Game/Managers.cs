// Stand-in for the game's managers: game flow and loading, time (pause) and key bindings.
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    const int LoadingFrames = 20;

    public static GameManager instance;

    public bool isLoading;
    int loadingFramesLeft;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Loading ends a fixed number of frames after the map work, counted frame by frame.
        if (isLoading && --loadingFramesLeft <= 0)
        {
            isLoading = false;
        }
    }

    // Host helpers: what the game's menus do.
    public void NewGame()
    {
        BeginLoading();
        WorldMapGenerator.instance.GenerateMap();
    }

    public void StartBattleTester()
    {
        BeginLoading();
        WorldMapGenerator.instance.GenerateMapBattleTester();
    }

    public void LoadGame(string path)
    {
        BeginLoading();
        MapSaveData.Read(path).LoadMap();
    }

    public void SaveGame(string path)
    {
        MapSaveData.Capture().Save(path);
    }

    void BeginLoading()
    {
        isLoading = true;
        loadingFramesLeft = LoadingFrames;
        GameGUI.instance.loadingScreen.Show();
        SceneManager.LoadScene("World");
    }
}

public class TimeManager : MonoBehaviour
{
    public static TimeManager instance;

    public bool devPause;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        Time.timeScale = devPause ? 0f : 1f;
    }
}

// The game's own bindings; none of them is a function key.
public class InputManager : MonoBehaviour
{
    public static InputManager instance;

    public KeyCode pause = KeyCode.Space;
    public KeyCode[] hotbar =
    {
        KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5,
        KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9
    };

    void Awake()
    {
        instance = this;
    }
}
