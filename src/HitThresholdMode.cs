/// <summary>
/// What a <see cref="Weapon"/> hit is measured by against its threshold.
/// </summary>
public enum HitThresholdMode
{
    Velocity,
    Force
}
