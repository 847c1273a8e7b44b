using UnityEngine;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;
using Jalvanor.Thylacine.Commons.Managers;
#if !UNITY_DESKTOP
#endif

public class Tournament : BaseScene
{

}
