/*
 * Base behaviour for menu scenes: it slides the scene's UI tiles in on Start and out again before
 * navigation, using Unity's name-based Invoke to run the next step once the longest tile animation
 * ends. Subclasses override MoveInComplete to start their work after the move-in. Loading a scene,
 * going back and opening feedback each move the tiles out first, then ask BulldogAppManager to
 * change scene. Escape acts as back while no alert is visible.
 */
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseScene : MonoBehaviour
{
    [Header("Unity 5")]
    public List<UITileObject> uiTiles = new List<UITileObject>();
    public Transform uiTileContainerLeft;
    public Transform uiTileContainerCenter;
    public Transform uiTileContainerRight;

    [Header("Legacy")]
    public List<TileObject> tiles = new List<TileObject>();
    public GameObject tilesTargetsContainerLeft;
    public GameObject tilesTargetsContainerCenter;
    public GameObject tilesTargetsContainerRight;

    /// <summary>
    /// Target scene and history flag stored by LoadScene for LoadSceneTweenComplete; a second
    /// LoadScene during the move-out overwrites them before they are read.
    /// </summary>
    private string sceneToLoad;

    private bool addSceneToLoadToHistory = true;

    protected virtual void Awake ()
    {
        uiTileContainerLeft.gameObject.SetActive(false);
        uiTileContainerCenter.gameObject.SetActive(false);
        uiTileContainerRight.gameObject.SetActive(false);
    }

    protected virtual void Start ()
    {
        AnalyticsTrackView();

        MoveIn();
    }

    protected virtual void AnalyticsTrackView()
    {
        JalvaNor.Cobra.Core.Util.AnalyticsUtil.TrackView(Application.loadedLevelName);
    }

    /// <summary>
    /// Each tile is anchored to the three containers, reset to its start position and started. The
    /// longest duration reported decides when MoveInComplete runs, and the sound plays halfway
    /// through it.
    /// </summary>
    public virtual void MoveIn ()
    {
        float maxMoveTime = 0f;

        for (int i = 0; i < uiTiles.Count; i++)
        {
            UITileObject uiTile = uiTiles[i];

            uiTile.AnchorToObjectLeft = this.uiTileContainerLeft;
            uiTile.AnchorToObjectCenter = this.uiTileContainerCenter;
            uiTile.AnchorToObjectRight = this.uiTileContainerRight;

            uiTile.SetStartPosition();

            float moveTime = uiTile.MoveIn();
            maxMoveTime = Mathf.Max(moveTime, maxMoveTime);
        }

        StartCoroutine(PlayMoveInSound(uiTiles.Count, maxMoveTime));

        Invoke("MoveInComplete", maxMoveTime);
    }

    IEnumerator PlayMoveInSound (int tileCount, float maxMoveTime)
    {
        yield return new WaitForSeconds(maxMoveTime / 2.0f);

        // More than one tile plays the multiple-tile sound; zero or one tile plays the other.
        if (tileCount > 1)
        {
            MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/screen_move_in_multiple", null);
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/screen_move_in_multiple_03", null);
        }
    }

    protected virtual void MoveInComplete ()
    {

    }

    protected virtual void OnDestroy ()
    {

    }

    protected virtual void OnEnable ()
    {

    }

    protected virtual void OnDisable ()
    {

    }

    protected virtual void Update ()
    {
        // With more than one scene in history, escape goes back; on the first scene it quits the
        // application.
        if (Input.GetKeyDown(KeyCode.Escape) && UIAlertView.Singleton.Visible == false)
        {
            if (BulldogAppManager.Singleton.PreviousScenes.Count > 1)
            {
                this.BackClick();
            }
            else
            {
                Application.Quit();
            }
        }
    }

    public virtual void LoadPreviousScene (float delay)
    {
        StartCoroutine(LoadPreviousScene_routine(delay));
    }

    protected virtual IEnumerator LoadPreviousScene_routine (float delay)
    {
        yield return new WaitForSeconds(delay);

        BackClick();
    }

    public virtual void LoadScene (string scene)
    {
        LoadScene(scene, true);
    }

    public virtual void LoadScene (string scene, bool addToHistory)
    {
        sceneToLoad = scene;

        addSceneToLoadToHistory = addToHistory;

        MoveOutAndInvoke("LoadSceneTweenComplete");
    }

    void LoadSceneTweenComplete ()
    {
        BulldogAppManager.Singleton.LoadScene(sceneToLoad, addSceneToLoadToHistory);
    }

    /// <summary>
    /// Invoke resolves the method by name at run time, so the string must match a method on this
    /// component exactly; it fires 0.3 seconds after the longest move-out.
    /// </summary>
    public virtual void MoveOutAndInvoke (string function)
    {
        float maxMoveTime = 0f;
        
        for (int i = 0; i < uiTiles.Count; i++)
        {
            float moveTime = uiTiles[i].MoveOut();
            maxMoveTime = Mathf.Max(moveTime, maxMoveTime);
        }

        if (uiTiles.Count > 1)
        {
            MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/screen_move_in_multiple", null);
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/screen_move_in_multiple_03", null);
        }

        Invoke(function, maxMoveTime + 0.3f);
    }

    public virtual void BackClick ()
    {
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/back_button", null);

        MoveOutAndInvoke("BackClickTweenComplete");
    }

    void BackClickTweenComplete ()
    {
        BulldogAppManager.Singleton.LoadPreviousScene();
    }

    public void SendFeedbackClick()
    {
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/back_button", null);

        MoveOutAndInvoke("SendFeedbackClickTweenComplete");
    }

    protected void SendFeedbackClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("SendFeedback");
    }
}
