/*
 * Declares an invitation service that derives from ServiceBase and has only an empty constructor.
 */
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Service.Impl;
using JalvaNor.Cobra.Core.Util;

namespace JalvaNor.Cobra.Core.Service
{
    public class InvitationService2 : ServiceBase
    {
        public InvitationService2()
        {
            
        }

    }

}
