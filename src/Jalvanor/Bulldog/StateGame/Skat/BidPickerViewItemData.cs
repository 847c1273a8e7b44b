/*
 * Picker row data that pairs the title passed to UIPickerViewItemData with a BidAction fixed at
 * construction.
 */
using System;


namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class BidPickerViewItemData : UIPickerViewItemData
	{
		public BidPickerViewItemData (string title, BidAction action) : base (title)
		{
			Action = action;
		}

		public BidAction Action
		{
			get;
			private set;
		}
	}
}
