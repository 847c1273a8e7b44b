/*
 * Fills one team column of the score screen with the title, two text lines and one avatar per
 * member. Member slots are the children of memberList and are reused by index. Missing slots are
 * cloned from the first child and leftover slots are hidden, so repeated loads keep the list in
 * step with the team.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Jalvanor.Thylacine.Commons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class GameScoreTeamView : MonoBehaviour {

    [SerializeField]
    private LocalizedUIText title;
    [SerializeField]
    private TextMeshProUGUI line1Text;
    [SerializeField]
    private TextMeshProUGUI line2Text;

    [SerializeField]
    private Transform memberList;


    public void LoadInfo(GameScore.TeamInfo teamInfo) {
        SetText(title.Textmesh, teamInfo.title);
        title.SetKey(teamInfo.title);
        SetText(line1Text, teamInfo.line1);
        SetText(line2Text, teamInfo.line2);
        // Column width follows the member count, e.g. 3 members give 360.
        GetComponent<LayoutElement>().preferredWidth = teamInfo.members.Count * 120;

        for (int i = 0; i < teamInfo.members.Count; ++i) {
            GameScore.MemberInfo mi = teamInfo.members[i];
            GameObject member = null;
            if (memberList.childCount > i)
                member = memberList.GetChild(i).gameObject;
            else {
                // memberList must keep at least one child to serve as the clone template.
                member = Instantiate<GameObject>(memberList.GetChild(0).gameObject);
                member.transform.SetParent(memberList);
                member.transform.localScale = memberList.GetChild(0).localScale;
            }

            member.SetActive(true);
            Avatar avatar = member.transform.GetChild(0).GetComponent<Avatar>();
            avatar.StartSpinning();
            avatar.DisableQuickChat();
            avatar.SetPlayer(mi.player);

            avatar.avatarView.IsGameAvatar = true;
            // A member icon takes precedence over the team icon; with neither, the icon is hidden.
            var icon = mi.icon ?? teamInfo.icon;
            avatar.avatarView.SetIcon(icon);
            avatar.avatarView.ShowIcon = icon != null;

            if (!string.IsNullOrEmpty(mi.say)) {
                // DefaultDisplayTime is raised to 60 only while the message is sent and is then
                // restored; CanTalk is switched off afterwards.
                float t = avatar.DefaultDisplayTime;
                avatar.DefaultDisplayTime = 60;
                QuickChat.Instance.Send(mi.player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, mi.say);
                avatar.CanTalk = false;
                avatar.DefaultDisplayTime = t;
            }
        }

        for (int i = teamInfo.members.Count; i < memberList.childCount; ++i)
            memberList.GetChild(i).gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the text object for a null or empty string but still assigns the text.
    /// </summary>
    private void SetText(TextMeshProUGUI obj, string text) {
        obj.gameObject.SetActive(!string.IsNullOrEmpty(text));
        obj.text = text;
    }
}
