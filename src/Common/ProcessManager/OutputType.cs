namespace TalviTo.SMI.Common.ProcessManager
{
    /// <summary>
    /// Which stream a line of process output came from; StandardError is another name for Error.
    /// </summary>
    public enum OutputType
    {
        Information,
        Error,
        StandardError = Error,
    }
}
