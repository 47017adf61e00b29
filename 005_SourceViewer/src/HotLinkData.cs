namespace MiveVo
{
    /// <summary>
    /// Event data in OnCustomNotify
    /// </summary>
    public class CustomNotityData
    {
        /// <summary>
        /// Notification type
        /// </summary>
        public CustomNotifyType NotifyType { get; set; } = CustomNotifyType.None;

        /// <summary>
        /// Notification data
        /// </summary>
        public object NotifyData { get; set; } = null;
    }
}
