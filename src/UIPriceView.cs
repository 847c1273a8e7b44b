/*
 * Renders an integer price as localized text plus optional coin and locked icons. All the work
 * happens in the Price setter, which switches on the value: 0 can mean free and -1 locked, each
 * behind its own flag, and any other value is printed as a number.
 */
using UnityEngine;
using UnityEngine.Events;
using Jalvanor.Thylacine.Commons.Managers;

public class UIPriceView : MonoBehaviour
{
    public LocalizedUIText Text;
    public UnityEngine.UI.Image Icon;
    public UnityEngine.UI.Image LockedIcon;

    public bool HideIconIfFree = true;
    public float HorizontalDisplacementIfFree = 0.03f;
    public bool ShowFreeWhenZero = true;
    public bool ShowLockedWhenMinusOne = true;

    private int price = 0;

    public int Price
    {
        get
        {
            return price;
        }
        set
        {
            price = value;

            if(LockedIcon != null)
            {
                // The locked icon is hidden first, so moving away from -1 clears it.
                LockedIcon.gameObject.SetActive(false);
            }

            if (price == 0 && ShowFreeWhenZero)
            {
                Text.Key = "gamedashboard.price.free";
                // When HideIconIfFree is false, the icon keeps whatever state it had before.
                if (Icon != null && HideIconIfFree)
                {
                    Icon.gameObject.SetActive(false);
                }
                Vector3 localPos = Text.transform.localPosition;
                // The offset is added to the text's current position on each assignment of a free
                // price.
                localPos.x += HorizontalDisplacementIfFree;
                Text.transform.localPosition = localPos;
            }
            else if (price == -1 && ShowLockedWhenMinusOne)
            {
                Text.Key = "gamedashboard.price.locked";
                if (Icon != null)
                {
                    Icon.gameObject.SetActive(false);
                }
                if (LockedIcon != null)
                {
                    LockedIcon.gameObject.SetActive(true);
                }

            }
            else
            {
                // Format N with no decimals and a space as group separator prints 12345 as 12 345.
                // Negatives other than -1, and 0 or -1 with their flags off, also end up here.
                System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
                nfi.NumberDecimalDigits = 0;
                nfi.NumberGroupSeparator = " ";
                Text.Key = price.ToString("N", nfi);
                if (Icon != null)
                {
                    Icon.gameObject.SetActive(true);
                }
            }            
        }
    }

}
