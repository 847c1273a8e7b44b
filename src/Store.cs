/*
 * An empty MonoBehaviour that adds no fields or behavior.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Service;

public class Store : MonoBehaviour {

}
