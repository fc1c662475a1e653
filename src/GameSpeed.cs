/// <summary>
/// Game speed setting; stored in the settings file as its int value.
/// </summary>
public enum GameSpeed
{
    Normal,
    Fastest
}
