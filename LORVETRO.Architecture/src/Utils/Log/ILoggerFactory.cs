namespace LORVETRO.Architecture.Utils.Log
{
    /// <summary>
    /// Handed in by the caller; may return null for a name it has no logger for.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger Build(string name);
    }
}
