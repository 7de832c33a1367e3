/// <summary>
/// A unit kind known by its type only (guardians leave it unprotected).
/// </summary>
public class Castle2Enemy : Enemy
{
}
