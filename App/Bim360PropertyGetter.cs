/*
 * Returns an entity's categorised BIM properties by delegating to the project object's properties
 * handler, but only when it is a Bim360PropertiesHandler; any other handler or null gives null.
 */
using System.Collections.Generic;

public class Bim360PropertyGetter : PropertyGetter
{
    public Bim360PropertyGetter(IProjectObject behaviour) : base(behaviour)
    {
    }

    public override List<BimCategory> GetCategorisedProperties(int entityId)
    {
        
        if (Behaviour.BimPropertiesHandler is Bim360PropertiesHandler handler) 
        {
            return handler.GetCategorisedEntityAttributes(entityId);
        }

        return null;
    }
}
