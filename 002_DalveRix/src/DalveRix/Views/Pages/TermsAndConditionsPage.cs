/*
 * Builds the terms page entirely in code. The header, welcome and acceptance lines insert the
 * app-name constant, and "Last updated" uses the current year. The numbered sections come from a
 * fixed list assigned to an ItemsControl. The XAML item template binds to each TermsSection's
 * Number, Title and Body by name, so renaming those properties empties the display without a
 * compile error.
 */
using System;
using System.Collections.Generic;
using MireLio.Util;

namespace DalveRix.Views.Pages
{
    public partial class TermsAndConditionsPage : System.Windows.Controls.Page
    {
        public TermsAndConditionsPage()
        {
            InitializeComponent();
            var appName = KStrings.APP_NAMESPACE;
            pageHeader.Title = "Terms & Conditions";
            pageHeader.Subtitle = "Please read before using the app";
            tbWelcome.Text = "Welcome to " + appName;
            tbAcceptance.Text = "By continuing to use " + appName
                + ", you confirm that you have read and understood these Terms & Conditions.";
            // This is the device's current year at construction, not a stored revision date, so it
            // changes every calendar year.
            tbLastUpdated.Text = "Last updated: " + DateTime.Now.Year;
            // Assigned once from a plain List, which has no change notifications, so editing the
            // collection later would not refresh the view.
            termsSections.ItemsSource = createSections();
        }

        /// <summary>
        /// Returns a new list on each call, in display order. Section numbers are hand-written
        /// strings, not derived from position, so inserting or removing a section means renumbering
        /// the entries after it.
        /// </summary>
        private static IList<TermsSection> createSections()
        {
            // The "\n\n" inside section 5's body renders as a blank line between paragraphs,
            // because the bound TextBlock wraps text and honours line breaks.
            return new List<TermsSection>
            {
                new TermsSection("1", "Educational use only",
                    "The app is a preparation and revision aid. It is not the official examination body and does not guarantee a particular score, admission, result or examination outcome. Content may contain mistakes or become outdated, so follow official instructions and confirm important information with the relevant examination body."),
                new TermsSection("2", "Your responsibilities",
                    "Provide accurate account information, protect your login and use the app lawfully. Do not copy, scrape, redistribute or commercially reuse the content; interfere with the app or its servers; reverse-engineer the app; impersonate another user; or use the app to cheat in a live examination."),
                new TermsSection("3", "Payments and support",
                    "Prices, package details and payment terms are shown during purchase. A successful payment does not replace the need to complete activation where activation is required. If a payment fails, is duplicated or does not produce access, keep your receipt and contact support through the app. Refunds are handled according to the displayed purchase terms, the payment provider’s rules and applicable law."),
                new TermsSection("4", "Correct date and time",
                    "Before opening or activating the app, set your phone, tablet or computer to the correct date, time and time zone. The app uses the device clock for access checks, exam timing, progress records and package expiry. An incorrect clock may cause activation errors, incorrect expiry, or inaccurate exam records. Please correct it before using the app."),
                new TermsSection("5", "Packages and activation",
                    "An activation applies to the exam package you selected; it does not automatically activate every package in the app. Each activation remains available until the end of the corresponding exam period for that year. For example, an activation for this year’s JAMB package remains active for that package until this year’s JAMB examination is over. The package details and end date recorded by the service apply where they specify a different period.\n\nActivation codes and product keys are personal to the purchaser. Keep them safe and do not share, resell or use them to bypass access controls. Contact support if an activation is missing, duplicated or unsuccessful."),
                new TermsSection("6", "What the app provides",
                    "The app provides educational practice tools such as questions, mock exams, explanations, revision materials, performance reports and other features that may be available for your package. Some features require an internet connection, an account or an active package."),
                new TermsSection("7", "Availability and changes",
                    "We may update questions, explanations, features, package content or these terms to improve the service or reflect examination changes. Access may be interrupted by maintenance, connectivity problems, device issues or events outside our control. Offline content may not include the latest updates until the app connects again."),
                new TermsSection("8", "Privacy and communication",
                    "Your personal information is handled under the app’s Privacy Policy. By using the app, you may receive necessary service messages such as activation, account, update or examination notifications. You are responsible for keeping your contact details and notification settings up to date."),
                new TermsSection("9", "Suspension and contact",
                    "Access may be suspended or ended if an activation expires, a payment is reversed, the app is misused or these terms are breached. If you have a question or believe there is an error with your account or package, contact the support team using the Contact Us option in the app.")
            };
        }

        /// <summary>
        /// Immutable row for the item template; the private setters fix all three values at
        /// construction.
        /// </summary>
        private sealed class TermsSection
        {
            public string Number { get; private set; }
            public string Title { get; private set; }
            public string Body { get; private set; }

            /// <summary>
            /// Performs no validation, so a null title or body simply shows as empty text.
            /// </summary>
            public TermsSection(string number, string title, string body)
            {
                Number = number;
                Title = title;
                Body = body;
            }
        }
    }
}
