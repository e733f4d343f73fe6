/*
 * Extends State with a slide state id of 9, hiding the base constant.
 */
using Rennovia;

namespace Parasitus
{
    public class NinjaStates : State
    {
        public new const int slide = 9;
        public NinjaStates()
        {
        }
    }
}
