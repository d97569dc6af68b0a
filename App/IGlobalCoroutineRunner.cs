/// <summary>
/// The coroutine runner of the project context, which outlives the scenes.
/// </summary>
public interface IGlobalCoroutineRunner : ICoroutineRunner
{
}
