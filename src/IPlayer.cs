/// <summary>
/// A seat's controller as PlayerManagerScript drives it: a human (Player) or a bot (BotPlayer).
/// </summary>
public interface IPlayer
{
    bool IsPlaying();

    void MakeAction();

    void StartTurn();

    void EndTurn();
}
