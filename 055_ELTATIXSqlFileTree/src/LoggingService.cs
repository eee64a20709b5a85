namespace ELTATIX.Loggers;

/// <summary>
/// The client's console logger: information lines go to the standard output and errors to the
/// standard error, each with its UTC time and level.
/// </summary>
public class LoggingService
{
    public void LogInfo(string message) => Write(Console.Out, "INFO", message);

    public void LogError(string message) => Write(Console.Error, "ERROR", message);

    public void LogError(Exception exception, string message) =>
        Write(Console.Error, "ERROR", message + Environment.NewLine + exception);

    private static void Write(TextWriter writer, string level, string message) =>
        writer.WriteLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
}
