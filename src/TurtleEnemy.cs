/// <summary>
/// A unit kind known by its type only (guardians leave it unprotected).
/// </summary>
public class TurtleEnemy : Enemy
{
}
