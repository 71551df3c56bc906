namespace LORVETRO.Architecture.Utils.Log
{
    /// <summary>
    /// A logger that discards whatever it is given; the name is only that of the logger it replaces.
    /// </summary>
    public class BlackholeLogger : ILogger
    {
        public BlackholeLogger(string name) { }

        public void Info(string message) { }
    }
}
