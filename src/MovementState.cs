/// <summary>
/// The character movement state that <see cref="Movement"/> sets and <see cref="Metabolism"/> reads.
/// </summary>
public enum MovementState
{
  Idle,
  Walking,
  Sprinting,
  Climbing
}
