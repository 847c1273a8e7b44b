/*
 * Shows a headline and a grid of action buttons for a human player and reports the chosen action.
 * Show fills the grid lazily: it sets the headline key, installs count and cell delegates over the
 * given actions, and asks the grid to load, and each cell's ActionButton is bound to its action.
 * Button text and state text come from the IHumanInteraction set with SetPanel, not from this
 * component, whose own GetButtonInfo and GetStateInfo return empty values. Clicks come back
 * through SelectAction, which raises OnActionSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Bulldog.StateGame
{
    /**
     * A component which takes care of the the UIElements to support player interaction.
     * Includes a headline and some buttons.
     */
    public class InteractionPanel: MonoBehaviour, IHumanInteraction
    {

        [SerializeField]
        private LocalizedUIText text;
        [SerializeField] 
        private Grid buttonGrid;
        [SerializeField] 
        private Image background;
        [SerializeField]
        private GridLayoutGroup buttonLayoutGroup;

        public event ActionSelected OnActionSelected;

        /// <summary>
        /// Source of the button and state text passed to each ActionButton; it must be set with
        /// SetPanel before the state-based Show overload is used, since that overload calls it
        /// directly.
        /// </summary>
        private IHumanInteraction panel;
        
        public void SetPanel(IHumanInteraction panel)
        {
            this.panel = panel;
        }

        public void SetMaxColumns(int count)
        {
            if(buttonLayoutGroup!=null)
            {
                // A positive count fixes the column count, so 3 wraps six buttons into two rows;
                // zero or less lets the layout flow freely.
                if(count>0){
                buttonLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                buttonLayoutGroup.constraintCount = count;
                } else{
                buttonLayoutGroup.constraint = GridLayoutGroup.Constraint.Flexible;
                }
            }
        }

        public void SetHorizontalSpacing(float spacing)
        {
            if(buttonLayoutGroup!=null)
            {
                // Only the x spacing changes; y is carried over from the current value.
                buttonLayoutGroup.spacing = new Vector2(spacing, buttonLayoutGroup.spacing.y);
            }
        }

        public void SetVerticalSpacing(float spacing)
        {
            if(buttonLayoutGroup!=null)
            {
                buttonLayoutGroup.spacing = new Vector2(buttonLayoutGroup.spacing.x, spacing);
            }
        }

        public void Show(string key)
        {
            Show(key, null, null);
        }

        public void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
        {
            Show(panel.GetStateInfo(currentState), currentState, player, actions);
        }

        public void Show(string key, GameState currentState, GamePlayer player, params GameAction[] actions)
        {
            // Activating first undoes Hide, since Hide only deactivates the object.
            gameObject.SetActive(true);
            this.text.Key = key;
            // The delegates close over actions, currentState and player, so the grid reads this
            // call's values whenever it builds cells.
            this.buttonGrid.NumberDelegate = delegate(Grid grid) {
                return actions.Length;
            };
            this.buttonGrid.CellDelegate = delegate(Grid grid, GameObject cell, int index) 
            {
                GameAction act = actions[index];
                if (act != null)
                {
                    ActionButton actionButton = cell.GetComponent<ActionButton>();
                    if (actionButton != null)
                    {
                        actionButton.SetAction(act, panel, currentState, player);
                    }
                }
                else 
                {
                    // A null action leaves a blank slot: the cell stays in the grid, but all its
                    // children are deactivated.
                    for (int i = 0; i < cell.transform.childCount; i++)
                    {
                        cell.transform.GetChild(i).gameObject.SetActive(false);
                        
                    }
                }
            };
            this.buttonGrid.LoadData();
        }
        /**
         * Hides the interaction panel
         */
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /**
         * Called when a button was clicked, it triggers the OnActionSelect event.
         */
        public void SelectAction(GameAction action)
        {
            // Null actions are dropped, so listeners never receive null.
            if (OnActionSelected != null && action != null) 
            {
                OnActionSelected(action);
            }
        }

        public void SetButtonAlignment(TextAnchor anchor)
        {
            buttonLayoutGroup.childAlignment = anchor;
        }

        public void HideTitleAndBackground()
        {
            HideTitle();
            HideBackground();
        }

        /**
         * Hides the question / info in the top, which will be displayed with a simple text component.
         */
        public void HideTitle()
        {
            text.gameObject.SetActive(false);
        }

        /**
         * Hides the background of the interaction panel.
         */
        public void HideBackground()
        {
            background.gameObject.SetActive(false);
        }

        public void SetBackgroundOpacity(float opacity)
        {
            // Color is a struct, so it is read, changed and written back; only alpha changes.
            Color color = background.color;
            color.a = opacity;
            background.color = color;
        }

        public ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            return default(ActionButtonInfo);
        }

        public string GetStateInfo(GameState currentState)
        {
            return null;
        }
    }
}
