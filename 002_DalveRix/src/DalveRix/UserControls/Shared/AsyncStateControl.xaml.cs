/*
 * Shows one of two panels, chosen by each call to show. Loading shows an indeterminate progress
 * bar with a caption. Error, offline and empty results show an icon, a title, an optional
 * description and an optional action button. Every call replaces the stored callback and visible
 * texts, so the last call wins. The action button appears only when a callback is passed, and
 * clicking it runs that callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MireLio.Util.Theme;
using MaterialDesignThemes.Wpf;
namespace DalveRix.UserControls.Shared
{
    /// <summary>
    /// A single consistent loading / empty / error presentation for data fetches, so every fetching
    /// surface reports "loading", "nothing here", "could not load", and "offline" through one control
    /// instead of each inventing its own copy.
    /// </summary>
    public partial class AsyncStateControl : UserControl
    {
        /// <summary>
        /// Replaced on every show call, including with null, which hides the button.
        /// </summary>
        private System.Action onAction;

        public AsyncStateControl()
        {
            InitializeComponent();
        }

        public void show(AsyncStateType type, string title = null, string description = null,
            string actionLabel = null, System.Action onAction = null, bool compact = false)
        {
            this.onAction = onAction;
            // compact shrinks the surrounding margin from 24 to 12.
            rootPanel.Margin = new Thickness(compact ? 12 : 24);

            bool isLoading = type == AsyncStateType.Loading;
            loadingPanel.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
            emptyPanel.Visibility = isLoading ? Visibility.Collapsed : Visibility.Visible;
            if (isLoading)
            {
                loadingTitleText.Text = title ?? "Loading";
                System.Windows.Automation.AutomationProperties.SetName(this, loadingTitleText.Text);
                // A null title falls back to "Loading", but an explicit empty string hides the
                // caption.
                loadingTitleText.Visibility = string.IsNullOrEmpty(loadingTitleText.Text) ? Visibility.Collapsed : Visibility.Visible;
                // Loading returns early, so the other panel keeps whatever an earlier call set,
                // hidden while collapsed.
                return;
            }

            PackIconKind icon;
            string defaultTitle;
            string defaultDescription;
            switch (type)
            {
                case AsyncStateType.Error:
                    icon = PackIconKind.Alert;
                    defaultTitle = "Something went wrong";
                    defaultDescription = "We could not load this information. Please try again.";
                    break;
                case AsyncStateType.Offline:
                    icon = PackIconKind.CloudOffOutline;
                    defaultTitle = "You are offline";
                    defaultDescription = "Check your connection and try again. Saved content remains available offline.";
                    break;
                // Any type other than Loading, Error and Offline gets the inbox icon and no
                // default description.
                default:
                    icon = PackIconKind.InboxArrowDownOutline;
                    defaultTitle = "Nothing here yet";
                    defaultDescription = null;
                    break;
            }

            stateIcon.Kind = icon;
            titleText.Text = title ?? defaultTitle;
            // Null means "use the default", while an explicit empty string hides the description
            // line.
            string resolvedDescription = description ?? defaultDescription;
            descriptionText.Text = resolvedDescription;
            descriptionText.Visibility = string.IsNullOrEmpty(resolvedDescription) ? Visibility.Collapsed : Visibility.Visible;
            actionButton.Content = actionLabel ?? "Try again";
            // Screen readers hear the title and description joined; for Offline with no overrides
            // this gives "You are offline. Check your connection…".
            System.Windows.Automation.AutomationProperties.SetName(this, string.IsNullOrEmpty(resolvedDescription)
                ? titleText.Text : titleText.Text + ". " + resolvedDescription);
            System.Windows.Automation.AutomationProperties.SetName(actionButton, actionButton.Content.ToString());
            // The label defaults to "Try again", but the button shows only when a callback was
            // supplied.
            actionButton.Visibility = onAction != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            onAction?.Invoke();
        }
    }
}
