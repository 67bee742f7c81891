using System;

namespace DataGenerator
{
    /// <summary>
    /// Stops the execution after an error
    /// </summary>
    public class ErrorException : Exception
    {
    }
}
