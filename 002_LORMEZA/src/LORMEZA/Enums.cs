namespace LORMEZA
{
    public enum AchievementType
    {
        Splash,
        LightEntrance,
        FourthTriangle,
        Weird
    }

    /// <summary>
    /// One per letter of a name, A to Z.
    /// </summary>
    public enum LetterType
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>
    /// Keys of SharedData.musicTracks.
    /// </summary>
    public enum MusicTrack
    {
    }

    public enum CharacterPresence
    {
        InParty,
        Present,
        Absent
    }
}
