/*
 * Score service that holds only the shared Services reference inherited from ServiceBase.
 */
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Service
{
	public class ScoreService : ServiceBase {
		public ScoreService (Services services):base(services){
		}
	}
}
