/// <summary>
/// The kind of a level, which decides the metrics API instance that its events go to.
/// </summary>
public enum LevelType
{
	PERSONALITY,
	APTITUDE,
	ACHIEVEMENT
}
