/*
 * Base component that stores the shared Core reference for subclasses.
 */
using UnityEngine;

namespace Baccarat {

public abstract class BaseRefObject : MonoBehaviour, IRefObject {

	protected Core _coreObj;

	public virtual void SetRef(Core r) {
		_coreObj = r;
	}
}

}
