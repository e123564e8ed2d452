/// <summary>
/// Implemented by objects that expose a read-write Poolable flag for pooling.
/// </summary>
public interface MITIPoolable {
	bool Poolable {
		get;
		set;
	}
}
