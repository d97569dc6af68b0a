/// <summary>
/// A value holder taken from ObjectPool. Acquire sets its value, and Release or Dispose resets the
/// value to default before returning the holder to the pool.
/// </summary>
public class PooledReference<T> : Reference<T>, System.IDisposable
{
	public PooledReference() : base(default)
	{
	}

	public static PooledReference<T> Acquire(T value = default)
	{
		PooledReference<T> reference = ObjectPool.Acquire<PooledReference<T>>();
		reference.value = value;
		return reference;

	}

	public static void Release(PooledReference<T> reference)
	{
		reference.value = default;
		ObjectPool.Release<PooledReference<T>>(reference);;
	}


	public void Dispose()
	{
		Release(this);
	}
}
