namespace NorraTia
{
    /// <summary>
    /// Where the program's messages go, one line at a time.
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string text);
    }

    /// <summary>
    /// A logger whose text can be read back.
    /// </summary>
    public interface ISimpleLogger
    {
        string GetText();
    }

    /// <summary>
    /// Drops every line it is given.
    /// </summary>
    public class DummyLogger : ILogger
    {
        public static readonly DummyLogger Instance = new DummyLogger();

        public void WriteLine(string text)
        {
        }
    }
}
