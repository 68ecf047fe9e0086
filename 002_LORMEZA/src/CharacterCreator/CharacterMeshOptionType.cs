namespace CharacterCreator
{
    /// <summary>
    /// The name is shown as the creator's button label.
    /// </summary>
    public enum CharacterMeshOptionType
    {
        Eyes,
        Hair,
        Mouth
    }

    /// <summary>
    /// Cast to int to index CreatedCharacter.referenceBones.
    /// </summary>
    public enum CharaBoneOption
    {
    }
}
