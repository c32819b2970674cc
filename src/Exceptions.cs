namespace Encore.Exception
{
    /// <summary>
    /// Raised when the environment (configuration) of a manager can't be set up
    /// </summary>
    public class EncoreNetException : System.Exception
    {
        public EncoreNetException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Raised when the data store fails
    /// </summary>
    public class DataAccessException : System.Exception
    {
        public DataAccessException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
