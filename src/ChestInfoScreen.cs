/// <summary>
/// Holds a chest number, a report reason and a report message as strings, each passed to the
/// constructor and stored unchanged.
/// </summary>
public class ChestInfoScreen
{
    public string numberOfChest;
    public string reasonForReport;
    public string reportMessage;

    public ChestInfoScreen(string numberOfChest, string reasonForReport, string reportMessage)
    {
        this.numberOfChest = numberOfChest;
        this.reasonForReport = reasonForReport;
        this.reportMessage = reportMessage;
    }
}
