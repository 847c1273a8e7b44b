/*
 * Runs the turn loop of a game. Play installs the initial state and calls Progress, which asks the
 * actor of every active player, or the dummy actor when no player is active, for an action. A
 * coroutine then polls once per frame until enough actions have arrived. The collected actions run
 * one at a time, and each completion swaps in the returned state and either runs the next queued
 * action or starts a new round. The loop ends when a state reports IsFinal or, in simulation only,
 * when the depth limit is reached; both raise OnPlayComplete.
 */
using System;
using System.Collections; 
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using UnityEngine;

namespace JalvaNor.Cobra.Game.Controller {
    public class GameController {

        public event Action<GameActor, GameAction> OnActionReceived;
        public event Action<GameState> OnExecuteActions;
        public event Action<GameState, GameState> OnStateChanged;
        public event Action<GameState> OnPlayComplete;

        /// <summary>
        /// Zero or less disables the limit, and it is only checked when the controller runs as a
        /// simulation.
        /// </summary>
        public int LimitStateDepth { get; set; }

        private List<GameActor> gameActors;
        private GameActor dummyActor;

        private GameState currentState = null;
        public GameState CurrentState {
            get {
                return currentState;
            }
        }
        private List<ActorAction> actions;
        private bool simulation;
        /// <summary>
        /// Counts the states installed through ChangeState since Play, the initial one included.
        /// </summary>
        private int stateDepth;

        private IEnumerator waitRoutine;

        public GameController(List<GameActor> gameActors, GameActor dummyActor, bool sim) {
            this.simulation = sim;
            this.gameActors = gameActors;
            foreach(GameActor actor in gameActors) {
                actor.OnGetActionComplete += OnActorGetActionComplete;
            }
            this.dummyActor = dummyActor;
            this.dummyActor.OnGetActionComplete += OnActorGetActionComplete;
            this.currentState = null;
            this.actions = new List<ActorAction>();
            this.waitRoutine = null;
        }

        /// <summary>
        /// A null player means no active player and maps to dummyActor; a player that no actor
        /// belongs to gives null.
        /// </summary>
        public GameActor GetActor(GamePlayer p) {
            if(p == null) {
                return dummyActor;
            }
            return gameActors.Find(actor => {
                return actor.Player == p;
            });
        }

        public void Play(GameState initialState) {
            this.stateDepth = 0;
            ChangeState(initialState);
            Progress();
        }

        /// <summary>
        /// Needs a prior Play, since it reads the players of currentState.
        /// </summary>
        public void Stop() {
            if(waitRoutine != null) {
                CoroutineManager.StopCoroutine(waitRoutine);
                waitRoutine = null;
            }
            foreach(GamePlayer p in currentState.GameData.ActivePlayers) {
                GetActor(p).CancelGetAction();
            }
        }

        protected void Progress() {
            if(currentState.IsFinal) {
                if(OnPlayComplete != null) {
                    OnPlayComplete(currentState);
                }
                return;
            }
            // Actions left over from the previous round are dropped before new requests go out.
            this.actions.Clear();
            ReadOnlyCollection<GamePlayer> activePlayerList = currentState.GameData.ActivePlayers;
            if(activePlayerList.Count > 0) {
                foreach(GamePlayer p in activePlayerList) {
                    GetActor(p).GetAction(currentState);
                }
            } else {
                dummyActor.GetAction(currentState);
            }

            waitRoutine = WaitForActions();
            CoroutineManager.StartCoroutine(waitRoutine, simulation);
        }

        private IEnumerator WaitForActions() {

            ActorAction singleAction = null;
            // Loops while no Single action has arrived and fewer actions than active players are
            // queued; with no active players the zero-count check waits for the dummy's first
            // action. Example: with two active players and one normal action queued, 1 < 2 keeps
            // waiting, and a second arrival ends the wait.
            while(singleAction == null && (actions.Count == 0 || actions.Count < currentState.GameData.ActivePlayers.Count)) {
                singleAction = actions.Find((act) => { return act.Action.Single; });
                yield return null;
            }

            // Requests from players who did not answer are cancelled before execution.
            foreach(GamePlayer p in currentState.GameData.ActivePlayers) {
                GetActor(p).CancelGetAction();
            }
            if(OnExecuteActions != null) {
                OnExecuteActions(currentState);
            }
            ExecuteActions();
            waitRoutine = null;
        }

        /// <summary>
        /// If OnActionReceived has a subscriber, the action is not queued here; that subscriber
        /// must pass it to AddAction for WaitForActions to see it.
        /// </summary>
        private void OnActorGetActionComplete(GameActor actor, GameAction action) {
            if(OnActionReceived != null) {
                OnActionReceived(actor, action);
            } else {
                AddAction(actor, action);
            }
        }

        public void AddAction(GameActor actor, GameAction action) {
            actions.Add(new ActorAction(actor, action));
        }

        class ActorAction {

            public ActorAction(GameActor actor, GameAction action) {
                Actor = actor;
                Action = action;
            }

            public GameActor Actor { get; private set; }
            public GameAction Action { get; private set; }
        }

        /// <summary>
        /// A Single action runs first, otherwise the oldest queued one. The loop only continues
        /// once the action calls ReturnState.
        /// </summary>
        private void ExecuteActions() {
            ActorAction action = actions.Find((act) => { return act.Action.Single; });
            if(action == null) {
                action = actions.First();
            }
            actions.Remove(action);
            action.Action.OnExecuteComplete += OnActionExecuteComplete;
            action.Action.Execute(currentState, action.Actor.Player, simulation);
        }

        private void OnActionExecuteComplete(GameAction action, GameState state) {
            // Unsubscribing keeps a reused action instance from triggering this handler twice in a
            // later round.
            action.OnExecuteComplete -= OnActionExecuteComplete;
            ChangeState(state);
            // Example: with LimitStateDepth 3 in simulation, Play brings the depth to 1, and two
            // executed actions bring it to 3, so play completes without asking for more actions.
            if(LimitStateDepth > 0 && stateDepth >= LimitStateDepth && simulation) {
                if(OnPlayComplete != null) {
                    OnPlayComplete(currentState);
                }
            } else {
                // After a Single action the other queued actions are not executed, because
                // Progress clears them.
                if(action.Single || actions.Count <= 0) {
                    Progress();
                } else {
                    ExecuteActions();
                }
            }
        }       

        /// <summary>
        /// OnStateChanged receives the previous state, which is null on the first Play.
        /// </summary>
        private void ChangeState(GameState newState) {
            stateDepth++;
            GameState oldState = this.currentState;
            this.currentState = newState;
            if(OnStateChanged != null) {
                OnStateChanged(oldState, newState);
            }
        }
    }
}
