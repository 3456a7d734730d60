using System;

namespace CheckBox.Driver.Exceptions
{
    /// <summary>
    /// The agent answered and refused: the message is its own, with the detail when it gives one.
    /// </summary>
    public class AgentException : Exception
    {
        public AgentException(string message) : base(message)
        {
        }
    }
}
