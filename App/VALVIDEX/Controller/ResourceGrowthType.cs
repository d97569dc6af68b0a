/*
 * Three growth types; Constant is first, so it is the zero default.
 */
namespace VALVIDEX.Controller
{
    public enum ResourceGrowthType
    {
        Constant,


        Growing,


        Shrinking
    }
}
