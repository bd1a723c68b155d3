namespace AppServer
{
    /// <summary>
    /// What a failing request was for, handed to the retry handler's error display.
    /// </summary>
    public class ErrorContext
    {
    }
}
