/*
 * Slides a UI element between three anchor points with iTween and plays a sound when it is
 * clicked. SetStartPosition places it at the left or right anchor, MoveIn tweens it to the center
 * anchor, and MoveOut tweens it to the side opposite where it started. Each move returns its total
 * duration. If a Button is present, clicks play ClickSoundPath through AudioManager.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class UITileObject : MonoBehaviour {

    [HideInInspector]
    public Transform AnchorToObjectLeft;

    [HideInInspector]
    public Transform AnchorToObjectCenter;

    [HideInInspector]
    public Transform AnchorToObjectRight;

    public bool  StartAtLeftSide;

    /// <summary>
    /// Divided by 20 to give the tween delay in seconds, so a factor of 3 starts the move 0.15 s
    /// late.
    /// </summary>
    public float DelayFactor;

    public float TweenTime = 0.25f;

    public string ClickSoundPath = string.Empty;

    /// <summary>
    /// Adding on enable and removing on disable keeps a single PlayClickSound listener across
    /// enable cycles.
    /// </summary>
    void  OnEnable()
    {
        if (GetComponent<UnityEngine.UI.Button>() != null)
        {
            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(PlayClickSound);
        }
    }

    void  OnDisable()
    {
        if (GetComponent<UnityEngine.UI.Button>() != null)
        {
            GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(PlayClickSound);
        }
    }

    void  PlayClickSound()
    {
        AudioManager.Instance.ChannelInterface.Play( ClickSoundPath );
    }

    public void SetStartPosition()
    {
        if(StartAtLeftSide)
        {
            // Looks for a child of the anchor named like this GameObject, so each tile can have
            // its own target under a shared anchor; without one the anchor's own position is used.
            Transform pos = AnchorToObjectLeft.Find( this.name );
            if(pos==null) pos = AnchorToObjectLeft;
            transform.position = pos.position;
        }else{
            Transform pos = AnchorToObjectRight.Find( this.name );
            if(pos==null) pos = AnchorToObjectRight;
            transform.position = pos.position;
        }
    }

    public float MoveIn()
    {
        // With DelayFactor 4 the delay is 0.2 s, so with the default TweenTime of 0.25 the method
        // returns 0.45.
        float delay = DelayFactor/20;
        
        Transform pos = AnchorToObjectCenter.Find( this.name );
        if(pos==null) pos = AnchorToObjectCenter;
        // iTween looks up the "oncomplete" target method by this string, so renaming
        // MoveInComplete breaks the link without a compile error.
        iTween.MoveTo(this.gameObject, iTween.Hash("position",pos.position, "time",TweenTime, "easetype", iTween.EaseType.linear, "delay",delay, "oncomplete","MoveInComplete"));

        return TweenTime + delay;
    }

    private void MoveInComplete()
    {

    }

    public float MoveOut()
    {
        float delay = DelayFactor/20;

        // The exit side is the opposite of the start side, so a tile that started on the left
        // leaves to the right.
        if(StartAtLeftSide)
        {
            Transform pos = AnchorToObjectRight.Find( this.name );
            if(pos==null) pos = AnchorToObjectRight;
            iTween.MoveTo(this.gameObject, iTween.Hash("position",pos.position, "time",TweenTime, "easetype", iTween.EaseType.linear, "delay",delay, "oncomplete","MoveOutComplete"));
        }else{
            Transform pos = AnchorToObjectLeft.Find( this.name );
            if(pos==null) pos = AnchorToObjectLeft;
            iTween.MoveTo(this.gameObject, iTween.Hash("position",pos.position, "time",TweenTime, "easetype", iTween.EaseType.linear, "delay",delay, "oncomplete","MoveOutComplete"));
        }

        return TweenTime + delay;
    }

    private void MoveOutComplete()
    {

    }
}
