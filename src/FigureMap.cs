/*
 * Static registry of every figure by player and figure index, shared by all players so one player
 * can find another player's figure on a given pad.
 */
using UnityEngine;

public static class FigureMap
{
    private static readonly FigureScript[,] _figures = new FigureScript[GameManagerScript.MaxPlayers, GameManagerScript.MaxFigures];


    public static void Put(int playerId, int figureId, FigureScript figure)
    {
        _figures[playerId, figureId] = figure;
    }

    /// <summary>
    /// Skips playerId's own row and empty slots, compares pads by instance ID, and returns the
    /// first match in player-then-figure order, or null.
    /// </summary>
    public static FigureScript ProvideFigureOccupyingPad(int playerId, Transform pad)
    {
        for (int i = 0; i < GameManagerScript.MaxPlayers; i++)
        {
            if (i == playerId) { continue; }

            for (int j = 0; j < GameManagerScript.MaxFigures; j++)
            {
                if (_figures[i, j] != null && _figures[i, j].CurrentOccupiedPad != null)
                {
                    Transform occupiedPad = _figures[i, j].CurrentOccupiedPad;
                    if (occupiedPad.GetInstanceID() == pad.GetInstanceID())
                    {
                        return _figures[i, j];
                    }
                }
            }
        }
        return null;
    }
}
