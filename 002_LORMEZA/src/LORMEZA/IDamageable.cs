namespace LORMEZA
{
    public enum DamageType
    {
        None,
        Instant,
        Slash,
        Blunt,
        Pierce
    }

    /// <summary>
    /// Anything a hit can reach. The damager may be null (hazards and self-inflicted hits).
    /// BlockEffects tells hit effects to stay away from this object.
    /// </summary>
    public interface IDamageable
    {
        void TakeHit(Chara damager, DamageType damageType, bool trigger);
        bool BlockEffects();
    }
}
