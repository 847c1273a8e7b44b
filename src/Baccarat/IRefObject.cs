namespace Baccarat {

/// <summary>
/// A component that is handed the shared Core reference.
/// </summary>
public interface IRefObject {
	void SetRef(Core r);
}

}
