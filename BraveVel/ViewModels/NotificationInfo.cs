namespace BraveVel
{
    /// <summary>
    /// A notification a panel shows.
    /// </summary>
    public class NotificationInfo
    {
        public string Message { get; set; }
    }
}
