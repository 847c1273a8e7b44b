/*
 * Shows one totals cell under a team column: the team's totals when the team shares one total,
 * otherwise the given member's totals; Width sets the preferred layout width.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class GameScoreTotalView : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI total1Text;
    [SerializeField]
    private TextMeshProUGUI total2Text;

    public float Width {
        set {
            GetComponent<LayoutElement>().preferredWidth = value;
        }
    }

    public void LoadInfo(GameScore.TeamInfo teamInfo, GameScore.MemberInfo memberInfo) {
        // With a shared total the member is ignored; if neither branch applies, the texts stay as
        // they are in the template.
        if(teamInfo != null && teamInfo.sharedTotal) {
            SetText(total1Text, teamInfo.total1);
            SetText(total2Text, teamInfo.total2);
        }
        else if(memberInfo != null) {
            SetText(total1Text, memberInfo.total1);
            SetText(total2Text, memberInfo.total2);
        }
    }

    private void SetText(TextMeshProUGUI obj, string text) {
        obj.gameObject.SetActive(!string.IsNullOrEmpty(text));
        obj.text = text;
    }


}
