using JalvaNor.Cobra.Game.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Cobra.Game.Controller
{
    #region MCStartActor
    /// <summary>
    /// A monte carlo search tree strategy
    /// </summary>
    public class MCStartActor : ThreadStartActor
    {
        private GameController controller;
        private int currentAction;
        private List<ActionFitness> actions = new List<ActionFitness>();

        /// <summary>
        /// Construct a new Monte Carlo Search Actor
        /// </summary>
        /// <param name="players"></param>
        public MCStartActor(List<GamePlayer> players): base()
        {
            // Every player, this one included, is simulated by a RandomActor, so playouts after
            // the first move are uniformly random.
            var actors = new List<GameActor>(players.Count);
            foreach (GamePlayer p in players)
            {
                actors.Add(new RandomActor(p));
            }
            controller = new GameController(actors, new DummyActor(), true);
            controller.OnPlayComplete += HandleOnPlayComplete;
        }

        /// <summary>
        /// clears the current list of actions and retrieves new ones, then starts the thread
        /// </summary>
        /// <param name="state"></param>
        public override void GetAction(GameState state)
        {
            currentAction = 0;
            actions.Clear();
            var pos = state.GetPossibleActions(Player);
            foreach (GameAction a in pos)
            {
                actions.Add(new ActionFitness(a));
            }

            base.GetAction(state);
        }

        /// <summary>
        /// returns the best action
        /// </summary>
        /// <returns></returns>
        public override GameAction GetActionResult()
        {
            StopThread();
            // Starting from a random entry means that when all rewards tie, including all still at
            // zero, the pick among them is random.
            ActionFitness af = actions.GetRandom();
            double reward = af.Reward;
            foreach (ActionFitness a in actions)
            {
                double r = a.Reward;
                if (r > reward)
                {
                    af = a;
                    reward = r;
                }
            }
            return af.Action;
        }


        protected override void DoWork(GameState state)
        {
            GameState ncs = state.Copy();
            ncs.GameData.Randomize(Player);
            List<GameAction> pos = ncs.GetPossibleActions(Player);
            // Actions are matched by index, so the randomized copy must offer the same number of
            // actions in the same order as the original state.
            if (pos.Count != actions.Count)
            {
                string message = string.Format("the actions of the copied state ({0}) do not match the original ({1}). This is most likely a mistake in the copy or randomize of the game data: {2}", pos.Count, actions.Count, state);
                throw new InvalidOperationException(message);
            }
            // Each simulation tries only the action whose turn it is in the round-robin over
            // currentAction.
            GameAction act = pos[currentAction];
            act.OnExecuteComplete += HandleOnExecuteComplete;
            act.Execute(ncs, Player, true);
        }

        private void HandleOnExecuteComplete(GameAction act, GameState state)
        {
            act.OnExecuteComplete -= HandleOnExecuteComplete;
            controller.Play(state);
        }

        private void HandleOnPlayComplete(GameState endGameState)
        {
            // The score is credited to the action tried in this round, then the index advances so
            // successive simulations cycle through all actions in turn.
            int reward = endGameState.GameData.CurrentReward(Player);
            ActionFitness af = actions[currentAction];
            af.Fitness.Add(reward);
            // The modulo wraps back to the first action after the last; an empty action list
            // divides by zero here.
            currentAction = (currentAction = currentAction + 1) % actions.Count;
        }


        private class ActionFitness
        {
            public ActionFitness(GameAction act)
            {
                Action = act;
                Fitness = new List<int>();
            }
            public GameAction Action { get; set; }
            public List<int> Fitness { get; set; }
            public double Reward
            {
                get
                {
                    // An action with no finished simulations scores 0, the same as one whose games
                    // all ended at zero reward.
                    if (Fitness.Count > 0)
                        return Fitness.Average();
                    return 0;
                }
            }
        }
    }
    #endregion

    #region MCTSNode
    internal class MCTSNode
    {
        public IList<GamePlayer> Players;

        /// <summary>
        /// Construct a root node
        /// </summary>
        public MCTSNode() : this(null, null) { }

        /// <summary>
        /// Construct a node
        /// </summary>
        /// <param name="action"></param>
        /// <param name="parent"></param>
        public MCTSNode(GameAction action, MCTSNode parent)
        {
            if (parent != null)
            {
                // Children are keyed by the action's hash code, so two actions with equal hashes
                // share one node and FindChild returns it for either.
                int k = action.GetHashCode();
                parent.Children.Add(k, this);
            }
            Parent = parent;
            Children = new Dictionary<int, MCTSNode>();
            AverageUtility = new Dictionary<GamePlayer, double>();
            Simulations = 0;
        }

        public MCTSNode Parent { get; private set; }
        public Dictionary<int, MCTSNode> Children { get; private set; }
        public Dictionary<GamePlayer, double> Utility { get; set; }

        public Dictionary<GamePlayer, double> AverageUtility { get; set; }
        public uint Simulations { get; set; }

        /// <summary>
        /// Finds the child node belonging to the corresponding GameAction
        /// </summary>
        public MCTSNode FindChild(GameAction action)
        {
            if (action == null) return null;
            MCTSNode child = null;
            Children.TryGetValue(action.GetHashCode(), out child);
            return child;
        }

        public void Print(string file)
        {
        }
    }
    #endregion

    #region MCTSStartActor
    /// <summary>
    /// A monte carlo search tree strategy
    /// </summary>
    internal class MCTSStartActor : ThreadStartActor
    {

        protected GameController controller;
        double explorationExploitation;
        uint simulationsTotal;
        protected GameState currentState;
        protected MCTSNode root;
        protected MCTSNode currentNode;

        List<GamePlayer> activePlayers;
        GameState activeState;
        /// <summary>
        /// Construct a new Monte Carlo Search Actor
        /// </summary>
        /// <param name="players"></param>
        public MCTSStartActor(List<GamePlayer> players, double ee)
        {
            explorationExploitation = ee;

            var actors = new List<GameActor>(players.Count);
            foreach (GamePlayer p in players)
            {
                actors.Add(new RandomActor(p));
            }
            controller = new GameController(actors, new DummyActor(), true);
            controller.OnPlayComplete += HandleOnPlayComplete;

            root = null;
            currentNode = null;
            currentState = null;
            activePlayers = null;
            activeState = null;
        }

        /// <summary>
        /// Starts the simulations in the thread for a certain GameState
        /// </summary>
        public override void GetAction(GameState state)
        {
            currentState = state;
            simulationsTotal = 0;
            root = new MCTSNode();
            base.GetAction(state);
        }

        /// <summary>
        /// returns the best action
        /// </summary>
        public override GameAction GetActionResult()
        {
            StopThread();

            //// find action that was played most often
            GameAction actionTodo = null;
            double averageMax = double.MinValue;
            uint maxSims = 0;

            //// Here we should still play one random action from the set of possible ones;
            //// but only if there are possibilities we haven't simulated yet!
            var possibleActions = currentState.GetPossibleActions(Player);
            List<GameAction> notSimulated = new List<GameAction>();
            // Not every possible action may have been expanded if the search stopped early.
            if (possibleActions.Count != root.Children.Count)
            {
                Debug.LogError(string.Format("pos acts {0}, childs {1} in {2} simulations", possibleActions.Count, root.Children.Count, simulationsTotal));
            }

            root.Print("sims/" + Player.Name + "_" + currentState.GetType().Name + "_" + currentState.GameData.GetRegion("hand", actor.Player).CardCount + "_data.xml");
            Debug.LogWarning("=================== " + Player.Name + " [" + root.Simulations + "]");
            foreach (GameAction action in possibleActions)
            {
                if (!root.Children.ContainsKey(action.GetHashCode()))
                {
                    notSimulated.Add(action);
                    Debug.Log("Doesn't contain action [" + action + "] with hash [" + action.GetHashCode() + "]");
                    continue;
                } // this action hasn´t been tried 

                MCTSNode node = root.Children[action.GetHashCode()];
                double averageUtil = node.AverageUtility[Player];
                uint simCount = node.Simulations;

                Debug.Log("#sims: [" + node.Simulations + "]\t utility: [" + averageUtil.ToString("F4") + "]\t average: [" + (averageUtil/node.Simulations).ToString("F4") + "]" + action);
                if (actionTodo == null)
                {
                    // if it's absolutely the first one
                    actionTodo = action;
                    maxSims = simCount;
                    averageMax = averageUtil;
                }
                else if(simCount > maxSims)
                {
                    // this action scores more than the MAX then MAX is replaced
                    actionTodo = action;
                    maxSims = simCount;
                    averageMax = averageUtil;
                }
                else if (simCount == maxSims)
                {
                    if (averageUtil > averageMax)
                    {
                        actionTodo = action;
                        maxSims = simCount;
                        averageMax = averageUtil;
                    }
                }
            }
            // Only when no possible action has a child does the result fall back to a random
            // unsimulated action.
            if (actionTodo == null)
            {
                /// One of the possible actions could not have been explored
                /// this most likely means it hasn't gone by yet.
                /// but we can only pick one random action!
                Debug.Log("possible actions not among the simulated actions. choosing an unsimulated possible action at random...");
                actionTodo = notSimulated.GetRandom();
            }

            return actionTodo;
        }


        protected override void DoWork(GameState state)
        {
            // No search runs for the local player in single-player mode.
            if (Player.IsMe && GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER) return;

            GameState ncs = state.Copy();
            // Every step resets SimPlayer because callbacks may hand over states whose SimPlayer
            // was set elsewhere.
            ncs.SimPlayer = Player;
            ncs.GameData.Randomize(Player);

            RunSimulation(ncs);

            simulationsTotal++;
        }


        private void RunSimulation(GameState state)
        {
            state.SimPlayer = Player;
            currentNode = root;
            FindNextNode(null, state);
        }

        private MCTSNode FindNotSimulatedAction(List<GameAction> possibleActions, out GameAction action)
        {
            action = null;
            foreach (GameAction a in possibleActions)
            {
                if (currentNode.FindChild(a) == null)
                {
                    action = a;
                    return new MCTSNode(a, currentNode);
                }
            }
            return null;
        }


        /// <summary>
        /// Find the next node, depending on the current state of the game.
        /// A current player may be open (null) or closed (not null),
        /// this determines how the next node is picked (closed-ucb1-next or
        /// open-random-next).
        /// If the player is closed, then the other players can play their action
        /// before the tree is expanded (ucb1).
        /// If the player is open, then the other players can also play their actions,
        /// but without expanding the tree.
        /// </summary>
        /// <param name="prevAction">The previous action to be removed as a callback</param>
        /// <param name="state">The state on which we operate (so we don't depend on the callback variable, except the prevAction)</param>
        private void FindNextNode(GameAction prevAction, GameState state)
        {
            state.SimPlayer = Player;
            if (prevAction != null)
            {
                prevAction.OnExecuteComplete -= FindNextNode;
            }
            if (state.IsFinal)
            {
                HandleOnPlayComplete(state);
                return;
            }
            /// whose move is it?
            if (state.GameData.ActivePlayers.Count <= 1)
            {
                // only one player could do actions. so we calc this player's action closed and go to next root
                GamePlayer player = state.GameData.ActivePlayer;
                var possibleActions = state.GetPossibleActions(player);
                GameAction actionTodo = null;
                // Expansion comes first: any action without a child becomes a new node and the
                // rest of the game is played out randomly, otherwise UCB1 selects among existing
                // children.
                MCTSNode next = FindNotSimulatedAction(possibleActions, out actionTodo);
                if (next == null)
                {
                    currentNode = DetermineNextNode(player, state, possibleActions, out actionTodo);
                    actionTodo.OnExecuteComplete += FindNextNode;
                } else
                {
                    next.Players = state.GameData.ActivePlayers;
                    currentNode = next;
                    actionTodo.OnExecuteComplete += SimulateToEnd;
                }
                actionTodo.Execute(state, player, true);
            }
            else
            {
                // multiple players could do actions. so we copy the current state
                // and do the open move method.
                //-- this is done, so the same GameState is copied at both the
                //-- actions for players and the actions towards the end
                activeState = state.Copy();
                activePlayers = new List<GamePlayer>(state.GameData.ActivePlayers);
                // alv sorts this actor's own player to the front, so it chooses first among the
                // simultaneous players.
                activePlayers.Sort(alv);
                FindNextNodeMulti(null, state);
            }
        }

        /// <summary>
        /// Find the next node, this assumes multiple players can do actions,
        /// and that preferrably none of the GameActions is Single().
        /// </summary>
        /// <param name="prevAction">The previous action to be removed as a callback</param>
        /// <param name="state">The state on which we operate (so we don't depend on the callback variable, except the prevAction)</param>
        private void FindNextNodeMulti(GameAction prevAction, GameState state)
        {
            state.SimPlayer = Player;
            if (prevAction != null)
            {
                prevAction.OnExecuteComplete -= FindNextNodeMulti;
            }
            // Each call consumes the next active player; chaining continues only while players
            // remain and the chosen action is not Single.
            GamePlayer player = activePlayers[0];
            activePlayers.RemoveAt(0);
            var possibleActions = activeState.GetPossibleActions(player);
            GameAction actionTodo = null;
            MCTSNode next = FindNotSimulatedAction(possibleActions, out actionTodo);
            if (next == null)
            {
                currentNode = DetermineNextNode(player, activeState, possibleActions, out actionTodo);
                //-- please note that the node uct gets the activeState (a copy of `state`), and not state!
                if (activePlayers.Count > 0 && !actionTodo.Single)
                {
                    actionTodo.OnExecuteComplete += FindNextNodeMulti;
                } else
                {
                    actionTodo.OnExecuteComplete += FindNextNode;
                }
            }
            else
            {
                if (next.Players == null)
                {
                    next.Players = new List<GamePlayer>() { player };
                } else
                {
                    next.Players.Add(player);
                }

                currentNode = next;
                actionTodo.OnExecuteComplete += SimulateToEndMulti;
            }
            // Actions are looked up on activeState but executed on the live state.
            actionTodo.Execute(state, player, true);
        }

        private void SimulateToEndMulti(GameAction action, GameState nextGameState)
        {
            nextGameState.SimPlayer = Player;
            action.OnExecuteComplete -= SimulateToEndMulti;
            if (!action.Single)
            {
                // After an expansion, the remaining active players take random actions; a Single
                // action ends the round and goes straight to the random playout.
                foreach (GamePlayer p in activePlayers)
                {
                    var pos = activeState.GetPossibleActions(p);
                    GameAction a = pos.GetRandom();
                    if (a.Single)
                    {
                        a.OnExecuteComplete += SimulateToEnd;
                        a.Execute(nextGameState, p, true);
                        return;
                    }
                    a.Execute(nextGameState, p, true);
                }
            }
            SimulateToEnd(action, nextGameState);
        }

        /// <summary>
        /// Simulates the game to the end, in order to determine the end state
        /// </summary>
        /// <param name="action">The previous action, removed from the callback</param>
        /// <param name="nextGameState"></param>
        private void SimulateToEnd(GameAction action, GameState nextGameState)
        {
            nextGameState.SimPlayer = Player;
            action.OnExecuteComplete -= SimulateToEnd;
            controller.Play(nextGameState);
        }

        /// <summary>
        /// Determines the next node, when the current player is specified as being one of the actors.
        /// If the player is NULL, a random action is picked;
        /// otherwise the UCB1 method will be used.
        /// </summary>
        private MCTSNode DetermineNextNode(GamePlayer player, GameState state, List<GameAction> possibleActions, out GameAction actionTodo)
        {
            state.SimPlayer = Player;
            // A null player picks an action at random and may return a null child if that action
            // was never expanded.
            if (player == null)
            {
                actionTodo = possibleActions.GetRandom();
                return currentNode.FindChild(actionTodo);
            }

            return UCB1(player, state, possibleActions, out actionTodo);
        }

        protected virtual MCTSNode UCB1(GamePlayer player, GameState state, List<GameAction> possibleActions, out GameAction actionTodo)
        {
            actionTodo = null;
            double maxUtil = 0d;
            MCTSNode result = null;

            foreach (GameAction action in possibleActions)
            {
                MCTSNode childNode = currentNode.FindChild(action);
                // Both lookups assume every possible action already has a child; this branch is
                // reached only after FindNotSimulatedAction found none missing, so FindChild does
                // not return null here.
                double sims = (double)childNode.Simulations;
                // AverageUtility holds the summed utility of all simulations through this node,
                // not a mean, so it is divided by the child's simulation count here.
                double predictedUtility = childNode.AverageUtility[player] / sims;
                // Worked example: parent 100 simulations, child 10 with summed utility 6 gives 0.6
                // + ee * sqrt(ln 100 / 10), about 0.6 + ee * 0.68.
                double exploration = Math.Sqrt(Math.Log((double)currentNode.Simulations) / sims);

                double ucb = predictedUtility + explorationExploitation * exploration;

                // The result == null test makes the first action win even when its score is
                // negative, since maxUtil starts at zero.
                if (result == null || ucb > maxUtil)
                {
                    actionTodo = action;
                    result = childNode;
                    maxUtil = ucb;
                }
            }
            return result;
        }

        /// <summary>
        /// sim player = base.Player
        /// </summary>
        /// <param name="endGameState"></param>
        private void HandleOnPlayComplete(GameState endGameState)
        {
            endGameState.SimPlayer = Player;
            Dictionary<GamePlayer, double> util = new Dictionary<GamePlayer, double>();
            foreach (GamePlayer p in endGameState.GameData.Players)
            {
                int currReward = endGameState.GameData.CurrentReward(p);
                int maxReward = endGameState.GameData.MaxReward(p);
                // Rewards are scaled to a fraction of the player's maximum, so for example 30 of
                // 40 gives 0.75; values above 1 mean MaxReward understates the game.
                double reward = 1f * currReward / maxReward;

                if (reward > 1.0)
                {
                    Debug.LogWarning("result is more than 1. please check the MaxReward for this game.");
                }
                util.Add(p, reward);
            }
            // A freshly expanded leaf starts its totals with this game's utilities; a final node
            // reached again adds them to its totals.
            currentNode.Utility = util;
            if (currentNode.Simulations == 0)
                currentNode.AverageUtility = util;
            else
                currentNode.AverageUtility = currentNode.AverageUtility.ToDictionary(kvp => kvp.Key, kvp => kvp.Value + util[kvp.Key]);
            currentNode.Simulations += 1;
            // Walk up to the root, adding this game's utility to each ancestor's running total and
            // counting one more simulation, which UCB1 and GetActionResult later divide by.
            while (currentNode.Parent != null)
            {
                currentNode = currentNode.Parent;
                Dictionary<GamePlayer, double> avgUtil = new Dictionary<GamePlayer, double>();
                // Only players already present in the parent's totals are carried up; a key
                // missing from util makes the indexer throw.
                foreach (var kvp in currentNode.AverageUtility)
                {
                    avgUtil.Add(kvp.Key, currentNode.AverageUtility[kvp.Key] + util[kvp.Key]);
                }
                currentNode.AverageUtility = avgUtil;
                currentNode.Simulations += 1;
            }
        }

        /// <summary>
        /// Orders this actor's player before others; all other pairs compare as equal, so List.Sort
        /// keeps no guaranteed order among them.
        /// </summary>
        int alv(GamePlayer p1, GamePlayer p2)
        {
            if (p1 == p2) return 0;
            if (p1 == Player) return -1;
            if (p2 == Player) return 1;
            return 0;
        }
    }
    #endregion

    /// <summary>
    /// Actor responsible for sending the action to all other network actors
    /// </summary>
    public class NetworkActor : LinkedActor
    {
        public NetworkActor(GameActor actor) : base(actor, true) { }
    }
    
    /// <summary>
    /// This actor picks a random action
    /// </summary>
    public class RandomActor : GameActor
    {
        private GamePlayer player;
        public RandomActor(GamePlayer player)
        {
            this.player = player;
        }

        public override GamePlayer Player
        {
            get { return player; }
        }

        public override void GetAction(GameState s)
        {
            // Picks immediately and synchronously, so there is nothing to cancel.
            CancelGetAction();
            var pos = s.GetPossibleActions(Player);
            ReturnAction(pos.GetRandom());
        }

        public override void CancelGetAction() { }
    }


    /// <summary>
    /// This actor picks a random action from a list of possible ones.
    /// This particular test strategy creates a list of possible actions,
    /// copies the game state and does the first action in one thread
    /// and the second in the other thread.
    /// </summary>
    public class TTestActor : ThreadStartActor
    {
        private List<GameAction> actions = new List<GameAction>();

        public TTestActor() : base() { }

        /// <summary>
        /// Stores the possile actions from the state in an array
        /// and starts the thread
        /// </summary>
        /// <param name="state"></param>
        public override void GetAction(GameState state)
        {
            actions.Clear();
            var pos = state.GetPossibleActions(Player);
            actions.AddRange(pos);
            
            base.GetAction(state);
        }

        /// <summary>
        /// Stops the thread and returns a random action
        /// </summary>
        public override GameAction GetActionResult()
        {
            StopThread();
            return actions.GetRandom();
        }

        /// <summary>
        /// Does ... haha ... nothing
        /// </summary>
        /// <param name="state"></param>
        protected override void DoWork(GameState state) { }
    }



    /// <summary>
    /// This class acts as an endpoint for calls to the GetAction method in a local
    /// actor (thread), and targets an actual human player. The human player's thread
    /// will never finish 'GetAction' 
    /// </summary>
    internal class ThreadEndActor : GameActor
    {
        private ThreadStartActor actor;
        private GamePlayer player;
        public ThreadEndActor(ThreadStartActor actor, GamePlayer player)
        {
            if (actor == null)
                throw new ArgumentNullException("actor");
            if (player == null)
                throw new ArgumentNullException("player");
            
            this.actor = actor;
            this.player = player;
        }

        public override GamePlayer Player
        {
            get { return player; }
        }

        public override void GetAction(GameState s)
        {
            // Blocks on the linked search: GetActionResult stops its thread and returns the best
            // action found so far.
            GameAction a = actor.GetActionResult();
            ReturnAction(a);
        }

        public override void CancelGetAction() { }
    }
}
