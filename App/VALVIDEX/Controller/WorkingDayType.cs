/*
 * Three day kinds; Working is first, so it is the zero default.
 */
namespace VALVIDEX.Controller
{
    public enum WorkingDayType
    {
        Working,


        NonWorking,


        Exception
    }
}
