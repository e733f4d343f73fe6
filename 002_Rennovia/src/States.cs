namespace Rennovia
{
    /// <summary>
    /// Character state ids (as stored in BipedalCharacter.States) that mean the character is on its feet
    /// </summary>
    public static class States
    {
        public const int Walk = State.run;
        /// <summary>
        /// Raw ids; they must match the ids the character code stores in States.
        /// </summary>
        public const int Stand = 15;
        public const int CloudStand = 16;
        public const int CloudWalk = 17;
    }
}
