/*
 * Holds a plain pair of integers; the parameterless constructor leaves both at zero.
 */
namespace VALVIDEX.Controller
{
    public class ProgrammeLink
    {
        public int item1;
        public int item2;

        public ProgrammeLink()
        {

        }

        public ProgrammeLink(int item1, int item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }
    }
}
