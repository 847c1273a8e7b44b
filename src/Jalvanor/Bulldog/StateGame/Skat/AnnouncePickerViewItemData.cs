/*
 * Picker row data that pairs the title passed to UIPickerViewItemData with an AnnounceAction fixed
 * at construction.
 */
using System;


namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class AnnouncePickerViewItemData : UIPickerViewItemData
	{
		public AnnouncePickerViewItemData (string title, AnnounceAction action) : base (title)
		{
			Action = action;
		}

		public AnnounceAction Action
		{
			get;
			private set;
		}
	}
}
