/// <summary>
/// A value held by reference: a null Reference means "not given", and holders can share and
/// change the one value.
/// </summary>
public class Reference<T>
{
    public T value;

    public Reference(T value = default)
    {
        this.value = value;
    }

    public static implicit operator T(Reference<T> reference) => reference.value;
}
