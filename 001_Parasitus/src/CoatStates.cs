/*
 * Adds a hero state set with a charge state numbered 7, declared new over any inherited member
 * named charge.
 */
using Rennovia;

namespace Parasitus
{
        public class CoatStates : HeroStates
        {
           
            
            public new const int charge = 7;

            public CoatStates()
                : base()
            {

            }
        }

    
}
