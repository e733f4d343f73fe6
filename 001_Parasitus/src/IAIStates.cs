namespace Parasitus
{
    /// <summary>
    /// Marks a class of const int state ids for an enemy AI
    /// </summary>
    public interface IAIStates
    {
    }
}
