/*
 * Base for property getters that keep the project object they serve and leave lookup by entity id
 * to subclasses.
 */
using System.Collections.Generic;

public abstract class PropertyGetter : IHasBimProperties
{
    protected readonly IProjectObject Behaviour;

    public PropertyGetter(IProjectObject behaviour)
    {
        Behaviour = behaviour;
    }

    public abstract List<BimCategory> GetCategorisedProperties(int entityId);
}
