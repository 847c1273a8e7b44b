/*
 * Keeps a price label's background sized to its text and switches the label between a localized
 * "free" key and the numeric price. InternalUpdate runs on every Update, and in the editor through
 * ExecuteInEditMode; it can also be forced. It measures the text's rendered width and stretches
 * the background to that width plus its left and right borders. The Price setter swaps the text,
 * moves the text and background sideways for a free price and shows or hides the icon.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PriceView : MonoBehaviour {

	public tk2dSlicedSprite background;

	public Jalvanor.Thylacine.Commons.View.LocalizedTextMeshPro text;

	public tk2dBaseSprite icon;

	public bool hideIconIfFree = true;

	public float horizontalDisplacementIfFree = 0.094f;

	/// <summary>
	/// -1 means the price was never set. The getter reports it as 0, but the setter treats it as
	/// not free, so the first assignment does not undo a shift that never happened.
	/// </summary>
	private int _price = -1;

	public void ForceUpdate()
	{
		this.InternalUpdate ();
	}

	// Update is called once per frame
	private void Update ()
	{
		this.InternalUpdate ();
	}

	/// <summary>
	/// Both the text and the background must be assigned. Otherwise nothing is resized.
	/// </summary>
	private void InternalUpdate ()
	{
		if(this.text != null && this.background != null)
		{
			Vector4 dataRect = Jalvanor.Thylacine.Commons.Util.GeneralUtil.GetDataRect (this.text.gameObject, true, false, false);
			
			// The width comes from the x and z components of the text's data rect. It is converted
			// from world units to pixels so it can be added to the sprite's border sizes.
			float width = dataRect.z - dataRect.x;

			float widthInPixels = Jalvanor.Thylacine.Commons.Util.GeneralUtil.UnitsToPixels (width);

			Vector2 dimensions = this.background.dimensions;

		// Only the width changes and the height is kept. Without a current sprite, the unchanged
		// dimensions are written back.
		if (this.background.CurrentSprite != null)
		{
			Vector3 scaledTexelSize = this.background.CurrentSprite.boundsData [1];
			
			// The per-axis ratio of boundsData[1] to texelSize scales the border values before
			// they are added to the text width.
			Vector3 pixels = new Vector3(scaledTexelSize.x / this.background.CurrentSprite.texelSize.x,
			                             scaledTexelSize.y / this.background.CurrentSprite.texelSize.y, 1);
			
			dimensions.x = widthInPixels + this.background.borderLeft*pixels.x + this.background.borderRight*pixels.x;
		}	

			background.dimensions = dimensions;


		}
	}

	public int Price
	{
		get
		{
			if(_price == -1)
			{
				return 0;
			}

			return _price;
		}

		set
		{

			// A previous price of 0 had shifted the text and background by
			// horizontalDisplacementIfFree, so the shift is undone first. Setting 0 again nets no
			// movement: minus 0.094, then plus 0.094.
			if(this._price == 0)
			{
				Vector3 textPosition = this.text.transform.localPosition;
				textPosition.x -= this.horizontalDisplacementIfFree;
				this.text.transform.localPosition = textPosition;

				Vector3 backgroundPosition = this.background.transform.localPosition;
				backgroundPosition.x -= this.horizontalDisplacementIfFree;
				this.background.transform.localPosition = backgroundPosition;
			}

			this._price = value;

			if(this._price == 0)
			{
				this.text.Key = "gamedashboard.price.free";

				Vector3 textPosition = this.text.transform.localPosition;
				textPosition.x += this.horizontalDisplacementIfFree;
				this.text.transform.localPosition = textPosition;

				Vector3 backgroundPosition = this.background.transform.localPosition;
				backgroundPosition.x += this.horizontalDisplacementIfFree;
				this.background.transform.localPosition = backgroundPosition;

				if(this.icon != null && hideIconIfFree == true)
				{
					this.icon.gameObject.SetActive(false);
				}
			}
			else
			{
				this.text.Key = "{0}";
				this.text.Args = new string[]{ this._price.ToString() };

				if(this.icon != null)
				{
					this.icon.gameObject.SetActive(true);
				}
			}
		}
	}
}
