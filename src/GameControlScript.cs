/**
 * Controls scripts attached to the Control game object that is created on game startup on first scene.
 * */
using UnityEngine;
using System.IO;

// Prevent "Component" removal until the control object is explicitly destroyed.
public class GameControlScript : MonoBehaviour {

    /// <summary>
    /// Holds the single surviving instance that the static Control property returns; it stays null
    /// until the first Awake runs, so reading Control before then yields null.
    /// </summary>
    static GameControlScript _control;

    private GameSpeed _gameSpeedType;
    private float _musicVolume;
    private float _soundVolume;
    private bool _isCameraEnabled;
    
    private const string SettingsFileName = "player_set.dat";
    private const string ScoreFileName = "player_sco.dat";

    private const GameSpeed DefaultGameSpeed = GameSpeed.Normal;
    private const float DefaultMusicVolume = 25f;
    private const float DefaultSoundVolume = 35f;
    private const bool DefaultEnabledCamera = true;

    // Marks save files written in the current format.
    private const int SaveFormatMarker = 0x53415631;

    /// <summary>
    /// Sized by MaxPlayersCount, so there are four slots. Each slot stays a default PlayerSettings
    /// (null name, zero-valued PlayerType) until InitializeAllPlayers overwrites it.
    /// </summary>
    private PlayerSettings[] _players = new PlayerSettings[MaxPlayersCount];

    public const int MaxPlayersCount = 4;
    public const int LevelIndex = 1;
    public const int MainMenuIndex = 0;

    public PlayerSettings[] Players
    {
        get { return _players; }
    }

    [HideInInspector]
    public bool IsSplashScreenDisplayed = true;

    public static GameControlScript Control
    {
        get { return _control; }
    }

    public GameSpeed GameSpeedType
    {
        get { return _gameSpeedType; }
    }

    /// <summary>
    /// Normal maps to 1 and every other GameSpeed maps to 1.5. That includes Fastest and any
    /// undefined value cast in by ReadSettings.
    /// </summary>
    public float GameSpeedValue
    {
        get
        {
            if (_gameSpeedType == GameSpeed.Normal)
                return 1f;
            else
                return 1.5f;
        }
    }

    /// <summary>
    /// Only values strictly above 1 count as fast. SetGameSpeed(1.2f) stores Fastest, so
    /// GameSpeedValue then returns 1.5. SetGameSpeed(1f), 0 or a negative value stores Normal.
    /// </summary>
    public void SetGameSpeed(float speed)
    {
        if (speed > 1f)
        {
            _gameSpeedType = GameSpeed.Fastest;
        }
        else
        {
            _gameSpeedType = GameSpeed.Normal;
        }
    }

    /// <summary>
    /// Stored as given, with no clamping. The value persists only once SaveSettings writes it.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        _musicVolume = volume;
    }

    /// <summary>
    /// Figure code multiplies this value into its PlayOneShot volumes, so the stored scale carries
    /// straight through to clip loudness.
    /// </summary>
    public void SetSoundVolume(float volume)
    {
        _soundVolume = volume;
    }

    public float MusicVolume
    {
        get { return _musicVolume; }
    }

    public float SoundVolume
    {
        get { return _soundVolume; }
    }

    public bool IsCameraEnabled
    {
        get { return _isCameraEnabled; }
    }

    public void SetCameraEnabled(bool isEnabled)
    {
        _isCameraEnabled = isEnabled;
    }

    /// <summary>
    /// The environment variable is set on iPhone builds on every Awake, duplicates included, before
    /// any settings file is read.
    /// </summary>
    void Awake()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

        // The first instance survives scene loads and is the only one that loads settings. Any
        // later copy, such as one in a reloaded first scene, destroys its own game object so
        // Control keeps pointing at the original.
        if (_control == null)
        {
            DontDestroyOnLoad(gameObject);
            _control = this;

            InitializeGameSettings();
        }
        else if (_control != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// With no settings file, the defaults go into the fields and are also written out. Every later
    /// start then takes the load branch.
    /// </summary>
    void InitializeGameSettings()
    {
        // Condition: Data file exists
        if (File.Exists(Application.persistentDataPath + "/" + SettingsFileName))
        {
            LoadSettingsAndSetValues();
            Debug.Log("Loading last saved settings");
        }
        // Create loader file with default values
        else
        {
            _gameSpeedType = DefaultGameSpeed;
            _musicVolume = DefaultMusicVolume;
            _soundVolume = DefaultSoundVolume;
            _isCameraEnabled = DefaultEnabledCamera;

            SaveDefaultGameSettings();
            Debug.Log("Saving default settings");
        }
    }

    /// <summary>
    /// Writes only when no file exists, so an existing settings file is never overwritten with
    /// defaults here.
    /// </summary>
    private void SaveDefaultGameSettings()
    {
        var path = Application.persistentDataPath + "/" + SettingsFileName;

        if (!File.Exists(path))
        {
            GameSettings gameSettings = new GameSettings(
                DefaultGameSpeed,
                DefaultMusicVolume,
                DefaultSoundVolume,
                DefaultEnabledCamera);

            WriteSettings(path, gameSettings);
        }
    }

    /// <summary>
    /// Both arrays need at least MaxPlayersCount (4) entries or indexing throws. Entries beyond the
    /// fourth are ignored, and every slot is replaced.
    /// </summary>
    public void InitializeAllPlayers(string[] playerNames, PlayerType[] playerTypes)
    {
        for (int i = 0; i < MaxPlayersCount; i++)
        {
            _players[i] = new PlayerSettings(playerNames[i], playerTypes[i]);
        }
    }

    /// <summary>
    /// Snapshots the current fields into a GameSettings and rewrites the whole file through
    /// WriteSettings.
    /// </summary>
    public void SaveSettings()
    {
        var path = Application.persistentDataPath + "/" + SettingsFileName;

        GameSettings gameSettings = new GameSettings(_gameSpeedType, _musicVolume, _soundVolume, _isCameraEnabled);

        WriteSettings(path, gameSettings);
    }

    /// <summary>
    /// A missing file makes this use defaults without writing them. A present but unreadable or
    /// wrongly marked file also ends in defaults, through ReadSettings' fallback.
    /// </summary>
    public void LoadSettingsAndSetValues()
    {
        var path = Application.persistentDataPath + "/" + SettingsFileName;

        // Condition: Data file exists
        if (File.Exists(path))
        {
            GameSettings data = ReadSettings(path);

            // Use loaded data to set appropriate values and data structures.
            _gameSpeedType = data.GameSpeedType;
            _musicVolume = data.MusicVolume;
            _soundVolume = data.SoundVolume;
            _isCameraEnabled = data.IsCameraEnabled;
        }
        else
        {
            Debug.LogError("Settings configuration file does not exist!");

            Debug.Log("Falling back to load default settings");

            _gameSpeedType = DefaultGameSpeed;
            _musicVolume = DefaultMusicVolume;
            _soundVolume = DefaultSoundVolume;
            _isCameraEnabled = DefaultEnabledCamera;
        }
    }

    /// <summary>
    /// A null table is only logged, and any existing score file is left as it was.
    /// </summary>
    public void SaveLastScore(ScoreTable score)
    {
        if (score != null)
        {
            var path = Application.persistentDataPath + "/" + ScoreFileName;

            WriteScore(path, score);
        }
        else
        {
            Debug.LogWarning("Score table is null. Save operation not performed.");
        }
    }

    /// <summary>
    /// Returns null when the file is absent or ReadScore cannot read it. When the saved row count
    /// was -1, it returns a table whose Rows is null.
    /// </summary>
    public ScoreTable LoadLastScore()
    {
        // Condition: Data file exits
        var path = Application.persistentDataPath + "/" + ScoreFileName;

        if (File.Exists(path))
        {
            ScoreTable data = ReadScore(path);

            // Get Last Score data
            return data;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// The file layout is: int marker, int speed, float music volume, float sound volume, bool
    /// camera flag. ReadSettings reads the fields back in exactly this order. File.Create truncates
    /// any older file.
    /// </summary>
    private static void WriteSettings(string path, GameSettings settings)
    {
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(SaveFormatMarker);
            writer.Write((int)settings.GameSpeedType);
            writer.Write(settings.MusicVolume);
            writer.Write(settings.SoundVolume);
            writer.Write(settings.IsCameraEnabled);
        }
    }

    // Falls back to default values when the file cannot be read.
    private static GameSettings ReadSettings(string path)
    {
        // A truncated file throws EndOfStreamException, which is an IOException, so it lands on
        // the defaults below. A marker mismatch skips the body and reaches the same fallback.
        try
        {
            using (var reader = new BinaryReader(File.Open(path, FileMode.Open)))
            {
                if (reader.ReadInt32() == SaveFormatMarker)
                {
                    // The cast does not check the integer against defined GameSpeed members.
                    var gameSpeed = (GameSpeed)reader.ReadInt32();
                    var musicVolume = reader.ReadSingle();
                    var soundVolume = reader.ReadSingle();
                    var isCameraEnabled = reader.ReadBoolean();

                    return new GameSettings(gameSpeed, musicVolume, soundVolume, isCameraEnabled);
                }
            }
        }
        catch (IOException)
        {
        }

        Debug.Log("Falling back to load default settings");
        return new GameSettings(DefaultGameSpeed, DefaultMusicVolume, DefaultSoundVolume, DefaultEnabledCamera);
    }

    /// <summary>
    /// The layout is: int marker, int row count, then for each row a presence bool followed by
    /// rank, name and points written by WriteText.
    /// </summary>
    private static void WriteScore(string path, ScoreTable score)
    {
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(SaveFormatMarker);

            var rows = score.Rows;
            // Writing -1 lets ReadScore tell a null row array apart from an empty one, which is
            // written as 0.
            writer.Write(rows != null ? rows.Length : -1);

            if (rows != null)
            {
                foreach (var row in rows)
                {
                    writer.Write(row != null);

                    if (row != null)
                    {
                        WriteText(writer, row.Rank);
                        WriteText(writer, row.Name);
                        WriteText(writer, row.Points);
                    }
                }
            }
        }
    }

    // Returns null when the file cannot be read.
    private static ScoreTable ReadScore(string path)
    {
        try
        {
            using (var reader = new BinaryReader(File.Open(path, FileMode.Open)))
            {
                if (reader.ReadInt32() != SaveFormatMarker)
                {
                    return null;
                }

                // For example, count 2 with the second presence flag false reads back as a
                // two-element array whose second element is null.
                int count = reader.ReadInt32();

                if (count < 0)
                {
                    // This mirrors the -1 written for a null row array.
                    return new ScoreTable(null);
                }

                var rows = new PlayerScore[count];

                for (int i = 0; i < count; i++)
                {
                    // Rows whose flag is false keep the array's default null.
                    if (reader.ReadBoolean())
                    {
                        var rank = ReadText(reader);
                        var name = ReadText(reader);
                        var points = ReadText(reader);

                        rows[i] = new PlayerScore(rank, name, points);
                    }
                }

                return new ScoreTable(rows);
            }
        }
        catch (IOException)
        {
            // Covers truncated files, since EndOfStreamException derives from IOException.
            return null;
        }
    }

    /// <summary>
    /// BinaryWriter.Write(string) throws on null, so a presence bool comes first and the
    /// length-prefixed string is written only when present.
    /// </summary>
    private static void WriteText(BinaryWriter writer, string value)
    {
        writer.Write(value != null);

        if (value != null)
        {
            writer.Write(value);
        }
    }

    /// <summary>
    /// Reads the presence bool written by WriteText, then the string only if it was present, so a
    /// saved null comes back as null.
    /// </summary>
    private static string ReadText(BinaryReader reader)
    {
        return reader.ReadBoolean() ? reader.ReadString() : null;
    }
}

// Class wrapper for (Literally) GameSpeedType, MusicVolume, SoundVolume, CameraEnabled parameters
[System.Serializable]
class GameSettings
{
    /// <summary>
    /// These fields are copied to and from GameControlScript's matching fields and the settings
    /// file.
    /// </summary>
    private GameSpeed _gameSpeedType;
    private float _musicVolume;
    private float _soundVolume;
    private bool _isCameraEnabled;

    public GameSettings(GameSpeed gameSpeed, float musicVolume, float soundVolume, bool isCameraEnabled)
    {
        _gameSpeedType = gameSpeed;
        _musicVolume = musicVolume;
        _soundVolume = soundVolume;
        _isCameraEnabled = isCameraEnabled;
    }

    public GameSpeed GameSpeedType
    {
        get
        {
            return _gameSpeedType;
        }
    }

    public void SetGameSpeed(GameSpeed gameSpeedType)
    {
        _gameSpeedType = gameSpeedType;
    }

    public void SetMusicVolume(float volume)
    {
        _musicVolume = volume;
    }

    public void SetSoundVolume(float volume)
    {
        _soundVolume = volume;
    }

    public float MusicVolume
    {
        get { return _musicVolume; }
    }

    public float SoundVolume
    {
        get { return _soundVolume; }
    }

    public bool IsCameraEnabled
    {
        get { return _isCameraEnabled; }
    }
}

#region PlayerScore
[System.Serializable]
public class PlayerScore
{
    /// <summary>
    /// Rank and points are kept as text like the name. Any of the three may be null, and WriteText
    /// preserves that through a save and load.
    /// </summary>
    private string _rank;
    private string _name;
    private string _points;

    // ctor
    public PlayerScore(string rank, string name, string points)
    {
        _rank = rank;
        _name = name;
        _points = points;
    }

    public string Rank
    {
        get
        {
            return _rank;
        }

        set
        {
            _rank = value;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }

        set
        {
            _name = value;
        }
    }

    public string Points
    {
        get
        {
            return _points;
        }

        set
        {
            _points = value;
        }
    }
}
#endregion

#region Score Table
[System.Serializable]
public class ScoreTable
{
    /// <summary>
    /// The constructor keeps the caller's array reference, and Rows returns that same array.
    /// Changes made through either are visible to both.
    /// </summary>
    PlayerScore[] _rows;

    public ScoreTable(PlayerScore[] rows)
    {
        _rows = rows;
    }

    public PlayerScore [] Rows
    {
        get { return _rows; }
    }
}
#endregion

#region PlayerSettings 
/// <summary>
/// A value type, so each copy in Players is independent. Its name and type are fixed once
/// constructed.
/// </summary>
public struct PlayerSettings
{
    private string name;

    private PlayerType type;

    public PlayerSettings(string name, PlayerType type)
    {
        this.name = name;
        this.type = type;
    }

    public string Name
    {
        get { return name; }
    }

    public PlayerType Type
    {
        get { return type; }
    }
}
#endregion
