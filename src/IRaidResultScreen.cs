/// <summary>
/// A popup that shows a finished raid's result of type T.
/// </summary>
public interface IRaidResultScreen<T> where T : IRaidResult
{
}
