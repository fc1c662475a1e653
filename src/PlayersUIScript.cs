using UnityEngine;

/// <summary>
/// The in-game players panel on the object tagged "Players UI": one PlayerInfoScript bar per seat,
/// indexed by player id, and the finish counter sprites, indexed by the figures in finish (0 to 4).
/// </summary>
public class PlayersUIScript : MonoBehaviour
{
    public PlayerInfoScript[] playerBars;
    public Sprite[] figuresInFinishSprites;
    public GameObject gameOverPanel;

    private bool _isGameOverShown;

    public void InitPlayerBars(PlayerManagerScript[] players)
    {
        for (int i = 0; i < playerBars.Length; i++)
        {
            playerBars[i].gameObject.SetActive(false);
        }
        foreach (PlayerManagerScript player in players)
        {
            PlayerInfoScript bar = playerBars[player.PlayerId];
            bar.gameObject.SetActive(true);
            bar.Initialize(player.PlayerId, player.PlayerName, figuresInFinishSprites);
        }
    }

    public void HighlightPlayer(int playerId)
    {
        foreach (PlayerInfoScript bar in playerBars)
        {
            if (!bar.gameObject.activeSelf)
            {
                continue;
            }
            if (bar.PlayerId == playerId)
            {
                bar.HighlightInfo();
            }
            else if (bar.IsHighlighted)
            {
                bar.UnhighlightInfo();
            }
        }
    }

    public void IncrementFiguresInFinishCount(int playerId, int figuresInFinishCount)
    {
        playerBars[playerId].UpdateScore(figuresInFinishCount);
    }

    // Called on every frame once the game is over, so it acts only on the first call.
    public void GameOver(PlayerManagerScript[] players, int[] rankTable)
    {
        if (_isGameOverShown)
        {
            return;
        }
        _isGameOverShown = true;
        gameOverPanel.SetActive(true);

        PlayerScore[] rows = new PlayerScore[rankTable.Length];
        for (int rank = 0; rank < rankTable.Length; rank++)
        {
            foreach (PlayerManagerScript player in players)
            {
                if (player.PlayerId == rankTable[rank])
                {
                    rows[rank] = new PlayerScore((rank + 1).ToString(), player.PlayerName, player.ScorePoints.ToString());
                }
            }
        }
        GameControlScript.Control.SaveLastScore(new ScoreTable(rows));
    }
}
