/*
 * Collects the choices made on the setup screen. Name fields and per-slot Human, Bot or Empty
 * buttons write into two slot-indexed arrays, and every slot starts as Human. LoadLevel checks
 * that no more than two slots are empty, fills in missing names, passes both arrays to
 * GameControlScript and loads the game level. If the check fails, it shows the invalid dialog
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlaySetupScript : MonoBehaviour
{

    public GameObject invalidDialog;
    public GameObject loadingImage;
    private readonly string[] _playerDefaultNames = { "Rabbits", "Cats", "Mices", "Frogs" };
    private readonly string[] _botNames = { "Rabbits-Bot", "Cats-Bot", "Mices-Bot", "Frogs-Bot" };

    private string[] _playerNames = new string[GameControlScript.MaxPlayersCount];
    private PlayerType[] _playerTypes = new PlayerType[GameControlScript.MaxPlayersCount];

    public void SetPlayerName(InputField input)
    {
        // The slot is chosen by the InputField object's name, not its text. A name other than the
        // four listed is ignored.
        string playerName = input.name;
        if (playerName != null)
        {
            Dictionary<string, int> responses = new Dictionary<string, int>(GameControlScript.MaxPlayersCount)
            {
                {"Player1 Name", 0},
                {"Player2 Name", 1},
                {"Player3 Name", 2},
                {"Player4 Name", 3}
            };
            int result;
            if (responses.TryGetValue(playerName, out result))
            {
                switch (result)
                {
                    case 0:
                        _playerNames[0] = input.text;
                        break;
                    case 1:
                        _playerNames[1] = input.text;
                        break;
                    case 2:
                        _playerNames[2] = input.text;
                        break;
                    case 3:
                        _playerNames[3] = input.text;
                        break;
                }
            }
        }
    }

    public void SetPlayerHuman(int playerIndex)
    {
        // playerIndex comes straight from the caller and must lie within the slot arrays.
        _playerTypes[playerIndex] = PlayerType.Human;
    }
    
    public void SetPlayerBot(int playerIndex)
    {
        _playerTypes[playerIndex] = PlayerType.Bot;
    }

    public void SetPlayerEmpty(int playerIndex)
    {
        _playerTypes[playerIndex] = PlayerType.Empty;
    }

    public void LoadLevel()
    {
        if(IsGameSetupValid())
        {
            SetAllMissingNames();
            GameControlScript.Control.InitializeAllPlayers(_playerNames, _playerTypes);
            // The loading image is shown just before the scene load starts.
            loadingImage.SetActive(true);
            Application.LoadLevel(GameControlScript.LevelIndex);
        }
        else
        {
            invalidDialog.SetActive(true);
        }
    }

    private bool IsGameSetupValid()
    {
        int emptyPlayersCount = 0;
        for (int i = 0; i < GameControlScript.MaxPlayersCount; i++)
        {
            if (_playerTypes[i] == PlayerType.Empty)
            {
                emptyPlayersCount ++;
            }
        }

        // More than two empty slots fail. For example, three empties out of four leave a single
        // player and are rejected, while two empties pass.
        if (emptyPlayersCount > 2)
        {
            return false;
        }

        return true;
    }

    private void SetAllMissingNames()
    {
        for (int i = 0; i < GameControlScript.MaxPlayersCount; i++)
        {
            // A human keeps a typed name and gets the slot's default only when the name is null or
            // empty. A bot always gets its slot's bot name, replacing anything typed. Empty slots
            // keep whatever text they had.
            if (_playerTypes[i] == PlayerType.Human && (_playerNames[i] == null || _playerNames[i] == string.Empty))
            {
                _playerNames[i] = _playerDefaultNames[i];
            } 
            else if(_playerTypes[i] == PlayerType.Bot)
            {
                _playerNames[i] = _botNames[i];
            }
        }
    }

    private void Awake()
    {
        // Every slot defaults to Human, so a player who touches no buttons gets an all-human game.
        for (int i = 0; i < GameControlScript.MaxPlayersCount; i++)
        {
            _playerTypes[i] = PlayerType.Human;
        }
    }
}
