/// <summary>
/// Drop triggers, with implicit values onHit = 0 and onDeath = 1.
/// </summary>
public enum DropItemEventType
{
    onHit,
    onDeath,
}
