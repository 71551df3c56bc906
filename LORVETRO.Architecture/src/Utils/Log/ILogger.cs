/*
 * One-method logging contract; LogService hands these out, BlackholeLogger discards messages.
 */
namespace LORVETRO.Architecture.Utils.Log
{
    public interface ILogger
    {
        void Info(string message);
    }
}
