/// <summary>
/// The sabotage drawn from a dominant trait; None means no sabotage is running.
/// </summary>
public enum SabotageType { None, Predator, Disintegration, Phantom, Obsessive, Mirror }
