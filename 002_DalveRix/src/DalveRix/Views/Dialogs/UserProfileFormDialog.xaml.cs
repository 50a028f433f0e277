/*
 * Collects a learner's profile in a modal window, either creating a new profile or editing the one
 * passed in, with a first-run mode that adds a privacy note and a skip button. The constructor
 * fills the country list, applies defaults, adjusts labels and buttons for the mode and copies any
 * existing profile into the fields. Save validates the input, writes the fields onto a profile and
 * hands it to UserProfileService; skip creates an anonymous profile instead. In first-run mode
 * both paths make the new profile active through ActiveUserService and close the window with
 * DialogResult true.
 */
using System;
using System.Globalization;
using System.Linq;
using MireLio.Model;
using MireLio.Util.Users;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalveRix.Views.Dialogs
{
    public partial class UserProfileFormDialog : Window
    {
        /// <summary>
        /// Null when creating; when set, Save changes and updates this same instance instead of
        /// creating a new one.
        /// </summary>
        private readonly UserProfile existingProfile;
        private readonly bool firstRun;
        /// <summary>
        /// Created only in first-run mode, so it stays null otherwise.
        /// </summary>
        private Button skipButton;

        /// <summary>
        /// Assigned only in createAndActivateProfile, so after a successful edit it remains null;
        /// callers can read it after a create or a skip.
        /// </summary>
        public UserProfile savedProfile { get; private set; }

        public UserProfileFormDialog(UserProfile existingProfile, bool firstRun = false)
        {
            this.existingProfile = existingProfile;
            this.firstRun = firstRun;
            InitializeComponent();

            // Region names come from every specific culture; RegionInfo can throw for some culture
            // names, so those map to null and are filtered out, and Distinct folds regions shared
            // by several cultures, such as en-US and es-US both giving United States.
            var countries = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture =>
                {
                    try
                    {
                        return new RegionInfo(culture.Name).EnglishName;
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(country => !string.IsNullOrWhiteSpace(country))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(country => country, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Nigeria is pulled out of the sorted list and put first so it is both the top entry
            // and the default selection.
            countries.RemoveAll(country => country.Equals("Nigeria", StringComparison.OrdinalIgnoreCase));
            countries.Insert(0, "Nigeria");
            cbCountry.ItemsSource = countries;
            cbCountry.SelectedItem = "Nigeria";
            cbType.SelectedIndex = 0;
            // Index 1 skips the blank gender item, so new profiles start with Male selected.
            cbGender.SelectedIndex = 1;

            if (firstRun)
            {
                addFirstRunActions();
            }

            Title = firstRun ? "Welcome" : (existingProfile == null ? "Add Profile" : "Edit Profile");
            applyFormMode();
            if (firstRun)
            {
                lblUsername.Content = "Username";
                lblPhone.Content = "Phone Number";
                lblRegNo.Visibility = tbRegNo.Visibility = Visibility.Collapsed;
            }
            if (existingProfile == null)
            {
                lblUsername.Content = "Username";
                lblPhone.Content = "Phone Number";
                tbUsername.SetCurrentValue(AutomationProperties.NameProperty, "Username");
                tbPhone.SetCurrentValue(AutomationProperties.NameProperty, "Phone Number");
            }

            if (existingProfile != null)
            {
                tbName.Text = existingProfile.name;
                tbUsername.Text = existingProfile.username;
                tbPhone.Text = existingProfile.phone;
                tbEmail.Text = existingProfile.email;
                tbRegNo.Text = existingProfile.regNo;
                tbReferrer.Text = existingProfile.referrer;
                // If the stored country is not in the list, setting SelectedItem leaves the
                // selection null, so the value goes into the editable text instead and is saved
                // back unchanged.
                cbCountry.SelectedItem = existingProfile.country;
                if (cbCountry.SelectedItem == null && !string.IsNullOrWhiteSpace(existingProfile.country))
                {
                    cbCountry.Text = existingProfile.country;
                }

                // A null or empty stored type leaves the default chosen above in place; a null or
                // empty stored gender selects the blank gender item.
                selectComboItem(cbType, existingProfile.type);
                if (string.IsNullOrEmpty(existingProfile.gender)) cbGender.SelectedIndex = 0;
                selectComboItem(cbGender, existingProfile.gender);
            }
        }

        private void applyFormMode()
        {
            btnCancel.Visibility = firstRun ? Visibility.Collapsed : Visibility.Visible;
            btnSave.Content = firstRun ? "Continue" : (existingProfile == null ? "Save" : "Save profile");
            lblRegNo.Visibility = tbRegNo.Visibility = firstRun ? Visibility.Collapsed : Visibility.Visible;
        }

        private void addFirstRunActions()
        {
            var privacyNote = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 12),
                Background = TryFindResource("RaisedSurfaceBrush") as Brush,
                BorderBrush = TryFindResource("OutlineVariantBrush") as Brush,
                BorderThickness = new Thickness(1),
                Child = new TextBlock
                {
                    Text = "These details personalize results, study plans and support. You can update them later.",
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 13
                }
            };

            skipButton = new Button
            {
                Content = "Skip for now",
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = TryFindResource("MaterialDesignFlatButton") as Style
            };
            AutomationProperties.SetName(skipButton, "Skip profile setup for now");
            skipButton.Click += btnSkip_Click;

            // Both inserts go to index 0, so the note ends up above the skip button, and both sit
            // above the form fields.
            formContent.Children.Insert(0, skipButton);
            formContent.Children.Insert(0, privacyNote);
        }

        private void selectComboItem(ComboBox comboBox, string value)
        {
            // Matching is case-insensitive against each item's Content, so a stored value of
            // student selects Student; with no match the selection is left as it was.
            if (string.IsNullOrEmpty(value)) return;
            var items = comboBox.Items.OfType<ComboBoxItem>();
            foreach (var item in items)
            {
                if (value.Equals(item.Content?.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedItem = item;
                    break;
                }
            }
        }

        private string selectedComboText(ComboBox comboBox)
        {
            return (comboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();
        }

        private void createAndActivateProfile(UserProfile profile)
        {
            UserProfileService.getInstance().createProfile(profile);
            // Only the first-run path switches the active user; a profile added later is created
            // but not activated.
            if (firstRun)
            {
                ActiveUserService.getInstance().switchProfile(profile.localUserId);
            }
            savedProfile = profile;
        }

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            // Skip does nothing unless the dialog was opened in first-run mode and the button
            // exists.
            if (!firstRun || skipButton == null) return;
            createAndActivateProfile(UserProfile.createAnonymousBase());
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbName.Text))
            {
                showStatus("Please enter your name");
                return;
            }
            // Username and phone are required only when creating; an edit may leave them blank.
            if (existingProfile == null && string.IsNullOrWhiteSpace(tbUsername.Text))
            {
                showStatus("Please enter a username");
                return;
            }
            if (existingProfile == null && string.IsNullOrWhiteSpace(tbPhone.Text))
            {
                showStatus("Please enter your phone number");
                return;
            }

            var profile = existingProfile ?? UserProfile.createNew(tbName.Text.Trim(), false);

            profile.name = tbName.Text.Trim();
            profile.username = tbUsername.Text.Trim();
            profile.phone = tbPhone.Text.Trim();
            profile.email = tbEmail.Text.Trim();
            profile.regNo = tbRegNo.Text.Trim();
            // Text covers both a picked list item and a typed country name.
            profile.country = (cbCountry.Text ?? "Nigeria").Trim();
            profile.referrer = tbReferrer.Text.Trim();
            // Stored values are the lower-cased item text: Teacher becomes teacher and no
            // selection falls back to student; the blank gender item becomes null rather than an
            // empty string.
            profile.type = selectedComboText(cbType)?.ToLowerInvariant() ?? "student";
            profile.gender = string.IsNullOrWhiteSpace(selectedComboText(cbGender)) ? null : selectedComboText(cbGender).ToLowerInvariant();

            if (existingProfile != null)
            {
                UserProfileService.getInstance().updateProfile(profile);
            }
            else
            {
                createAndActivateProfile(profile);
            }

            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
