using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VelreBex.Model.Item;

namespace ValsaNix.Models.Notification
{
    /// <summary>
    /// A notification of a newly fetched item: its name and its date in the device's short date pattern.
    /// </summary>
    public class NotificationModel
    {
        public string Title { get; set; }

        public string LocalizedDate { get; set; }

        /// <summary>
        /// One notification per item.
        /// </summary>
        public static IList<NotificationModel> GetNotificationList(IEnumerable<Base> items)
        {
            return items.Select(item => new NotificationModel
            {
                Title = item.Name,
                LocalizedDate = item.StoredTimestamp.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture),
            }).ToList();
        }
    }
}
