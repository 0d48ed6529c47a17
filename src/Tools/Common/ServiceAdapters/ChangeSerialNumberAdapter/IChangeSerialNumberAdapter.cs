namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter
{
    /// <summary>
    /// Checks serial numbers against the YYMMHNNNN rule.
    /// </summary>
    public interface IChangeSerialNumberAdapter
    {
        string Error { get; set; }

        bool IsMatch(string serialNumber);
    }
}
