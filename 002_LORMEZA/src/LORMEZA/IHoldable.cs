namespace LORMEZA
{
    /// <summary>
    /// Frozen by LetterG while it holds the object.
    /// </summary>
    public interface IHoldable
    {
        void Restrict();
        void Unrestrict();
    }
}
