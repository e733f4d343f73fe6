using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Character state ids (as stored in BipedalCharacter.States) that the heroes' weapons check
    /// </summary>
    public static class CharacterState
    {
        /// <summary>
        /// Same id as State.crawl, so either name can be used.
        /// </summary>
        public const int CRAWLING = State.crawl;
        public const int PoweredUp = 18;
        public const int Recovering = 19;
    }
}
