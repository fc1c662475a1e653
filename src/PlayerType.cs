/// <summary>
/// Who sits on a seat.
/// </summary>
public enum PlayerType
{
    Empty,
    Human,
    Bot
}
