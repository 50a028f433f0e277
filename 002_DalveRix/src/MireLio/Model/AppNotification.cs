/*
 * A notification row with read state and a timestamp. actionVisibility is a WPF Visibility value,
 * collapsed by default, that a view can bind to show an action control.
 */
using System.Windows;

namespace MireLio.Model
{
    // 'source' separates announcement rows from content-update prompts;
    // it defaults to SOURCE_ANNOUNCEMENT.
    public class AppNotification
    {
        public const string SOURCE_ANNOUNCEMENT = "announcement";
        public const string SOURCE_CONTENT_UPDATE = "content_update";

        public int id { get; set; }
        public string message { get; set; }
        public bool isRead { get; set; }
        public string created_at { get; set; }

        // "announcement" | "content_update"
        public string source { get; set; } = SOURCE_ANNOUNCEMENT;

        public Visibility actionVisibility { get; set; } = Visibility.Collapsed;
    }
}
