/*
 * Three outcomes; the unnumbered members take 0, 1 and 2 in order.
 */
namespace MacMBoxExport
{
    public enum UtilityExitCodes
    {
        exitOperationSucceeded,
        exitOperationFailed,
        exitApplicationWithError
    }
}
