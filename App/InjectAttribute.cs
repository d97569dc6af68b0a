/// <summary>
/// Three attributes deriving from Zenject's Inject, InjectLocal and InjectOptional attributes,
/// adding only parameterless constructors.
/// </summary>
public class InjectAttribute : Zenject.InjectAttribute
{
    public InjectAttribute()
    {
    }
}



public class InjectLocalAttribute : Zenject.InjectLocalAttribute
{
    public InjectLocalAttribute()
    {
    }
}


public class InjectOptionalAttribute : Zenject.InjectOptionalAttribute
{
    public InjectOptionalAttribute()
    {
    }
}
