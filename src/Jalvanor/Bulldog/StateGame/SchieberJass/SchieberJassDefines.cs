/*
 * Defines class that adds nothing to GeneralDefines; its constructor is empty.
 */
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model;

using JalvaNor.Bulldog.Game.Jass.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class SchieberJassDefines : GeneralDefines
	{
		public SchieberJassDefines()
		{
		}
	}
}
