/*
 * Tracks each player's points round by round, keyed by player id, together with a turn index
 * shared with a multiplayer room. StartNewGame builds an empty list per player and StartNextRound
 * appends a zero to every list, so the current round is the last index. Reads and writes pass
 * through IsValidPlayer and IsValidRound, which log and turn the call into a no-op or a 0 result
 * on an unknown player or round. Setting CurrentTurn sends a set_current_turn room message, and
 * the constructor's handler applies that message when it arrives.
 */
using System.Linq;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

public class PointManager
{
    /// <summary>
    /// Added once to the total in GetPoints, never stored in any round.
    /// </summary>
    int _startPoints = 0;
    int _currentTurn = 0;
    Services _services;
    /// <summary>
    /// Player id to points per round, indexed by round number; all lists grow together in
    /// StartNextRound, which CurrentRound relies on.
    /// </summary>
    Dictionary<int, List<int>> _playerPoints = new Dictionary<int, List<int>>();
    /// <summary>
    /// Stays null until StartNextRound runs, so CurrentTurn does not broadcast before a round has
    /// started.
    /// </summary>
    CobraRoom _room;
    public PointManager(Services services)
    {
        _services = services;
        if (services != null)
        {
            services.Multiplayer.RoomMessage += delegate (Services s, CobraRoom room, CobraPlayer sender, CobraObject data)
            {
                if (data.ContainsKey("internal_cobra_command") && data.GetString("internal_cobra_command") == "set_current_turn")
                {
                    // Writes the field rather than the property, so applying a received turn does
                    // not send another message.
                    _currentTurn = data.GetInt("current_turn");
                    DebugConsole.Log("Set current turn: " + CurrentTurn);
                }
            };
        }
    }

    public int CurrentTurn
    {
        get
        {
            return _currentTurn;
        }
        set
        {
            _currentTurn = value;
            if (_services != null && _room != null)
            {
                CobraObject messageData = new CobraObject();
                messageData.Put("internal_cobra_command", "set_current_turn");
                messageData.Put("current_turn", value);
                _services.Multiplayer.SendMessageToRoom(_room, messageData);
            }
        }
    }

    /// <summary>
    /// Derived from the length of one list. After StartNewGame each list has one entry, giving 0;
    /// another StartNextRound gives 1. With no players the result is -1, which the current-round
    /// overloads reject.
    /// </summary>
    public int CurrentRound
    {
        get
        {
            if (_playerPoints.Values.Count > 0)
            {
                return _playerPoints.Values.First().Count - 1;
            }
            return -1;
        }
    }

    public int StartPoints
    {
        get
        {
            return _startPoints;
        }
        set
        {
            _startPoints = value;
        }
    }

    /// <summary>
    /// Leaves _room and StartPoints as they are, and resets the turn without broadcasting.
    /// </summary>
    public void Clear()
    {
        _playerPoints.Clear();
        _currentTurn = 0;
    }

    public void StartNewGame(CobraRoom room)
    {
        Clear();
        foreach (CobraPlayer player in room.Players)
        {
            DebugConsole.Log("_playerPoints.Add: " + player);
            // Dictionary.Add throws ArgumentException if two players share an id.
            _playerPoints.Add(player.Id(), new List<int>());
        }
        StartNextRound(room);
    }

    public void StartNextRound(CobraRoom room)
    {
        _room = room;
        foreach (List<int> points in _playerPoints.Values)
        {
            points.Add(0);
        }
        // Goes through the property, so the reset to turn 0 is sent to the room.
        CurrentTurn = 0;
    }

    /// <summary>
    /// Moves a player's whole point history to a new id. It refuses, with a logged error, if the
    /// old id is absent or the new one is already present.
    /// </summary>
    public void SwitchPlayer(CobraPlayer oldPlayer, CobraPlayer newPlayer)
    {
        foreach(int key in _playerPoints.Keys)
        {
            DebugConsole.Log("SwitchPlayer: " + key);
        }
        if (!_playerPoints.ContainsKey(oldPlayer.Id()))
        {
            DebugConsole.LogError("Player points doesn't contain " + oldPlayer);
            return;
        }
        if (_playerPoints.ContainsKey(newPlayer.Id()))
        {
            DebugConsole.LogError("Player points already contains " + newPlayer);
            return;
        }
        List<int> points = _playerPoints[oldPlayer.Id()];
        _playerPoints.Remove(oldPlayer.Id());
        _playerPoints.Add(newPlayer.Id(), points);
    }

    public void ResetPoints(CobraPlayer player)
    {
        if (IsValidPlayer(player))
        {
            // Zeroes every round but keeps the round count, so CurrentRound is unchanged.
            for (int round = 0; round < _playerPoints[player.Id()].Count; round++)
            {
                ResetPointsForRound(player, round);
            }
        }
    }

    public void ResetPointsForRound(CobraPlayer player, int round)
    {
        SetPoints(player, round, 0);
    }

    public void AddPoints(CobraPlayer player, int points)
    {
        AddPoints(player, CurrentRound, points);
    }

    public void AddPoints(CobraPlayer player, int round, int points)
    {
        if (IsValidPlayer(player) && IsValidRound(player, round))
        {
            _playerPoints[player.Id()][round] += points;
        }
    }

    public void SetPoints(CobraPlayer player, int points)
    {
        SetPoints(player, CurrentRound, points);
    }

    public void SetPoints(CobraPlayer player, int round, int points)
    {
        if (IsValidPlayer(player) && IsValidRound(player, round))
        {
            _playerPoints[player.Id()][round] = points;
        }
    }

    public int GetPoints(CobraPlayer player)
    {
        int sum = 0;
        if (IsValidPlayer(player))
        {
            for (int round = 0; round < _playerPoints[player.Id()].Count; round++)
            {
                sum += GetPoints(player, round);
            }
        }
        // Example: StartPoints 10 and rounds [3, 5] give 18. An unknown player still gets
        // StartPoints.
        return _startPoints + sum;
    }

    public int GetPoints(CobraPlayer player, int round)
    {
        if (IsValidPlayer(player) && IsValidRound(player, round))
        {
            return _playerPoints[player.Id()][round];
        }
        return 0;
    }

    public int GetPointsLastRound(CobraPlayer player)
    {
        return GetPoints(player, CurrentRound);
    }

    bool IsValidPlayer(CobraPlayer player)
    {
        if (!_playerPoints.ContainsKey(player.Id()))
        {
            DebugConsole.LogError("Player points doesn't contain " + player);
            return false;
        }
        return true;
    }

    bool IsValidRound(CobraPlayer player, int round)
    {
        // Indexes the dictionary directly, so callers check IsValidPlayer first; the && in each
        // caller short-circuits to keep that order.
        if (round < 0 || round >= _playerPoints[player.Id()].Count)
        {
            DebugConsole.LogError("Round (" + round + ") is invalid, only " + _playerPoints[player.Id()].Count + " rounds exists for player " + player);
            return false;
        }
        return true;
    }
}
