/*
 * Shows one game prompt at a time: a message text and wrapped rows of cloned button prefabs under
 * a lazily built "Screens" child, fading between prompts. ShowScreen fades out and drops every
 * earlier screen, clones the prompt parts, lays out the buttons below the text and fades the new
 * screen in. screenInfoList holds the screens still shown. When a fade-out ends with that list
 * empty, the background fades and the object is deactivated, unless a new screen arrives first.
 * RemoveScreens relies on the list that the first ShowScreen creates.
 */
namespace JalvaNor.Bulldog.Game {
    using UnityEngine;
    using Jalvanor.Thylacine.Commons.Util;
    using Jalvanor.Thylacine.Commons.View;
    using Jalvanor.Thylacine.Commons.Managers;
    using System.Collections.Generic;
    using System.Collections;

    public class BaseGameScreen : MonoBehaviour {

        public BaseGameButton HeartsButton;
        public BaseGameButton ClubsButton;
        public BaseGameButton DiamondsButton;
        public BaseGameButton SpadesButton;
        public BaseGameButton RaiseButton;
        public BaseGameButton NoneButton;

        public BaseGameButton StartGameButton;
        public BaseGameButton WaitButton;
        public BaseGameButton PassButton;
        public BaseGameButton SpecialsButton;

        public LocalizedTextMeshPro MessageText;
        public MeshRenderer Background;

        /// <summary>
        /// Distance in local units between button centres within a row and between rows.
        /// </summary>
        public float HorizontalButtonSpacing = 0.24f;
        public float VerticalButtonSpacing = 0.24f;

        /// <summary>
        /// -1 means no limit, putting every button in one row.
        /// </summary>
        public int MaxButtonsPerRow = -1;

        /// <summary>
        /// Seconds per fade, used for screens and the background alike.
        /// </summary>
        public float ButtonFadeTime = 0.3f;

        public bool Interactable;

        /// <summary>
        /// Created by the first ShowScreen, together with screenInfoList.
        /// </summary>
        private GameObject screens;
        private List<ScreenInfo> screenInfoList;
        /// <summary>
        /// Text of the newest screen, the one UpdateMessageText changes.
        /// </summary>
        private LocalizedTextMeshPro lastMessageText;

        /// <summary>
        /// Starts a fade-out for each listed screen and empties the list at once, so the running
        /// fades see an empty list unless a new screen is added.
        /// </summary>
        public virtual void RemoveScreens() {
            while(screenInfoList.Count > 0) {
                FadeOut(screenInfoList[0]);
                screenInfoList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Null buttons and an empty key give a screen with no buttons and an empty message.
        /// </summary>
        public void ShowEmptyScreen() {
            ShowScreen(null, string.Empty);
        }

        /// <summary>
        /// Greys every SkinnableItem under the button and turns off the Button sprite's
        /// BoxCollider; EnableButton reverses both with white.
        /// </summary>
        public void DisableButton(BaseGameButton button) {
            SkinnableItem[] skins = button.GetComponentsInChildren<SkinnableItem>();
            foreach(SkinnableItem skin in skins) {
                skin.ColorMultiplier = Color.gray;
            }
            button.Button.GetComponent<BoxCollider>().enabled = false;
        }

        public void EnableButton(BaseGameButton button) {
            SkinnableItem[] skins = button.GetComponentsInChildren<SkinnableItem>();
            foreach(SkinnableItem skin in skins) {
                skin.ColorMultiplier = Color.white;
            }
            button.Button.GetComponent<BoxCollider>().enabled = true;
        }

        public void EnableButton(BaseGameButton button, bool enabled) {
            if(enabled) {
                EnableButton(button);
            } else {
                DisableButton(button);
            }
        }

        protected BaseGameButton[] ShowScreen(BaseGameButton[] buttons, string messageKey) {
            return ShowScreen(buttons, messageKey, Vector3.zero);
        }
        /// <summary>
        /// Returns the clones in the order given, so callers can wire up the clones rather than the
        /// prefabs; returns null when buttons is null or when an exception is caught and logged.
        /// </summary>
        protected BaseGameButton[] ShowScreen(BaseGameButton[] buttons, string messageKey, Vector3 textOffset) {
            try {
                if(screens == null) {
                    screens = new GameObject("Screens");
                    screens.transform.parent = transform;
                    Vector3 screensPosition = screens.transform.localPosition;
                    screensPosition.z = 0;
                    screens.transform.localPosition = screensPosition;

                    screenInfoList = new List<ScreenInfo>();
                }

                // Read before RemoveScreens empties the list, so the appear sound plays only when
                // no screen was showing.
                bool fadeInBackground = (screenInfoList.Count == 0);

                RemoveScreens();

                // Reactivated because an earlier fade-out may have disabled the object.
                gameObject.SetActive(true);

                GameObject screen = new GameObject(messageKey);
                BaseGameButton[] buttonList = null;

                screen.transform.parent = screens.transform;

                Vector3 v;
                v = screen.transform.localPosition;
                v.z = 0;
                screen.transform.localPosition = v;

                Color c = Color.white;
                // Text and buttons start transparent for the fade-in.
                c.a = 0;
                /// Message Text

                LocalizedTextMeshPro displayedMessageText = GameObject.Instantiate(MessageText);
                displayedMessageText.transform.parent = screen.transform;
                displayedMessageText.transform.localScale = Vector3.one;

                lastMessageText = displayedMessageText;

                v = displayedMessageText.transform.localPosition;
                // Fixed text height; textOffset shifts it, and the buttons follow because v.y is
                // passed to PositionButtons.
                v.y = 0.301f;
                v.z = -0.1f;
                v += textOffset;
                displayedMessageText.transform.localPosition = v;

                displayedMessageText.Key = messageKey;

                displayedMessageText.TextMeshObj.color = c;

                /// Buttons
                if(buttons != null) {
                    int i = 0;
                    buttonList = new BaseGameButton[buttons.Length];
                    foreach(BaseGameButton button in buttons) {
                        BaseGameButton buttonInstance = GameObject.Instantiate(button);
                        buttonInstance.transform.parent = screen.transform;
                        buttonInstance.transform.localScale = Vector3.one;


                        buttonInstance.SetAlpha(c.a);

                        buttonList[i] = buttonInstance;
                        i++;
                    }
                    PositionButtons(buttonList, v.y);
                }

                FadeIn(new ScreenInfo(screen, buttonList, displayedMessageText), fadeInBackground);

                return buttonList;
            } catch(System.Exception e) {
                Debug.LogException(e);
            }
            return null;
        }

        protected void UpdateMessageText(string key, params string[] pArgs) {
            lastMessageText.SetKey(key, pArgs);
        }

        /// <summary>
        /// Centres the first row on x = 0 and places it 0.17 below the text. For 5 buttons, 3 per
        /// row and spacing 0.24: x_init = -(2 × 0.24) / 2 = -0.24, so row one sits at -0.24, 0,
        /// 0.24 and row two at -0.24, 0, one spacing lower.
        /// </summary>
        private void PositionButtons(BaseGameButton[] buttonList, float textYPosition) {
            int nButtonsPerRow = buttonList.Length;
            if(MaxButtonsPerRow != -1 && buttonList.Length > MaxButtonsPerRow) {
                nButtonsPerRow = MaxButtonsPerRow;
            }

            float x_init = -((nButtonsPerRow - 1) * HorizontalButtonSpacing) / 2;
            float y_init = textYPosition - 0.17f;

            Vector3 v = Vector3.zero;
            v.x = x_init;
            v.y = y_init;
            v.z = -0.9f;

            int i = 0;
            foreach(BaseGameButton button in buttonList) {
                button.transform.localPosition = v;
                v.x += HorizontalButtonSpacing;
                i++;
                if((i % nButtonsPerRow) == 0) {
                    v.y -= VerticalButtonSpacing;
                    v.x = x_init;
                }
            }
        }

        private void FadeIn(ScreenInfo info, bool isAppearing) {
            screenInfoList.Add(info);

            if(isAppearing) {
                MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/game/menu_appear", null);
            }

            StartCoroutine(Fade(info, 0f, 1f));
        }

        private void FadeOut(ScreenInfo info) {
            StartCoroutine(Fade(info, 1f, 0f));
        }

        private IEnumerator Fade(ScreenInfo info, float startAlpha, float endAlpha) {
            // Progress grows by deltaTime / ButtonFadeTime, so a 0.3 s fade at 60 fps takes about
            // 18 frames; the loop may end below 1, hence the end values set after it.
            for(float progress = 0; progress <= 1.0f; progress += Time.deltaTime / ButtonFadeTime) {
                float alpha = Mathf.Lerp(startAlpha, endAlpha, progress);

                if(info.Buttons != null) {
                    foreach(BaseGameButton button in info.Buttons) {
                        button.SetAlpha(alpha);
                    }
                }

                Color c = info.MessageText.TextMeshObj.color;
                c.a = alpha;
                info.MessageText.TextMeshObj.color = c;

                yield return null;
            }
            //Make sure end values are set
            if(info.Buttons != null) {
                foreach(BaseGameButton button in info.Buttons) {
                    button.SetAlpha(endAlpha);
                }
            }
            Color col = info.MessageText.TextMeshObj.color;
            col.a = endAlpha;
            info.MessageText.TextMeshObj.color = col;

            // Only fade-outs destroy their screen.
            if(endAlpha == 0) {
                Destroy(info.Screen);
            }

            // With no screens left, the background fades to endAlpha, and the fade stops early if
            // a screen is added. The object is disabled only if the list is still empty. The
            // original colour is then restored so the next prompt starts from it.
            if(screenInfoList.Count == 0) {
                Color originalColor = Background.material.color;
                Color newColor = originalColor;
                for(float progress = 0; progress <= 1.0f && screenInfoList.Count == 0; progress += Time.deltaTime / ButtonFadeTime) {
                    newColor.a = Mathf.Lerp(originalColor.a, endAlpha, progress);
                    Background.material.color = newColor;
                    yield return null;
                }
                if(screenInfoList.Count == 0) {
                    gameObject.SetActive(false);
                }
                Background.material.color = originalColor;
            }
        }
    }

    /// <summary>
    /// One shown prompt, the unit Fade works on: its root object, its button clones (null when it
    /// has none) and its message text.
    /// </summary>
    internal class ScreenInfo {
        public GameObject Screen;
        public BaseGameButton[] Buttons;
        public LocalizedTextMeshPro MessageText;

        public ScreenInfo(GameObject screen, BaseGameButton[] buttons, LocalizedTextMeshPro messageText) {
            Screen = screen;
            Buttons = buttons;
            MessageText = messageText;
        }
    }
}
