using UnityEngine;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Enum;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;
using Jalvanor.Thylacine.Commons.Managers;
#if !UNITY_DESKTOP
using Prime;
#endif

public class Tournament : BaseScene
{

}
