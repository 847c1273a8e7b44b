using System;
using System.Collections.Generic;

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// One item of an AccordionMenu: whether its children are shown, and the children.
	/// </summary>
	[Serializable]
	public class AccordionMenuItemData
	{
		public bool Expanded;
		public List<AccordionMenuItemData> Children = new List<AccordionMenuItemData>();
	}
}
