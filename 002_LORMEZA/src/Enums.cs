public enum LetterSelectState
{
    Hidden,
    Active,
    Complete,
    Confirmed
}

public enum FishSize
{
    Small,
    Medium,
    Large,
    ExtraLarge,
    ExtraExtraLarge
}

/// <summary>
/// Values index ChatData.chatProfiles, so they run 0..n-1 in profile order.
/// </summary>
public enum ChatParticipant
{
}

public enum BookshelfSide
{
    Front,
    Left,
    Right,
    Top
}
