namespace Valdefen.TalbeNo.Core
{
    public interface IReleaseNote
    {
        string Name { get; }

        /// <summary>
        /// The note's bytes; null when they can't be had.
        /// </summary>
        byte[] Download();
    }
}
