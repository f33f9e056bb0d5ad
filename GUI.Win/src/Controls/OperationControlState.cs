namespace GUI.Win.Controls
{
    /// <summary>
    /// State of a scan or clean operation; a new one may start only when Stopped.
    /// </summary>
    public enum OperationControlState
    {
        Stopped,
        Started
    }
}
