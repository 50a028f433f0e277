/*
 * Window that lets the user activate the app: it shows the product key, hosts code, pin and buy
 * tabs, and validates codes typed on the code tab. A valid code is saved through ActivationLogic,
 * announced with APP_ACTIVATED on the event bus, and closes the dialog with a true result. An
 * invalid code made only of digits is treated as a license pin and handed to the pin tab.
 */
using DalveRix;
using DalveRix.RESTService;
using DalveRix.UserControls.Activation;
using MireLio.Model;
using MireLio.Util;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace MireLio.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ActivationDialog.xaml
    /// </summary>
    public partial class ActivationDialog : Window
    {
        public string productKey { get; set; }
        ActivationLogic activationLogic;
        ActivateWithPinUserControl activateWithPinCtrl;
        public ActivationDialog()
        {
            InitializeComponent();
            // Binding to itself exposes productKey to the XAML.
            DataContext = this;

            activationLogic = ActivationLogic.getInstance();

            productKey = activationLogic.getProductKey();


            initTabItems();
        }

        private void initTabItems()
        {
            // The pin control is kept in a field so IsPin can pass a pin to it later.
            activateWithPinCtrl = new ActivateWithPinUserControl(this);

            ActivateWithCode.Content = new ActivateWithCodeUserControl(this);
            ActivateWithPin.Content =  activateWithPinCtrl;
            ActivateBuy.Content = new ActivateBuyUserControl();
        }

        public void activateApp(string activationCode)
        {
            // After Helpers.filterNumber the code must be at least 10 characters, or it is
            // rejected before any hashing.
            activationCode = Helpers.filterNumber(activationCode);
            if (activationCode.Length < 10)
            {
                MessageBox.Show("Invalid: Please enter the correct activation Code");
                return;
            }
            if (!activationLogic.isActivationCodeCorrect(activationCode))
            {
                // IsPin shows its own message and switches tabs, so the invalid-code message
                // appears only for codes that are not all digits.
                if (!IsPin(activationCode))
                {
                    MessageBox.Show("Invalid: Please enter the correct Activation Code");
                }
                return;
            }
            activationLogic.activateApp(activationCode);

            MyEventBus.post(new EventMessage(MyEvent.APP_ACTIVATED, null));
            MessageBox.Show("Congratulations: Your app has been activated successfully. Enjoy!!!");
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        bool IsPin(string text)
        {
            if(Regex.IsMatch(text, @"^[0-9]+$"))
            {
                MessageBox.Show("Looks like you supplied a License Pin, so you will be directed to the Pin activation page");
                // Selects the pin tab by index 2, by item and by its IsSelected flag.
                ActivationTabControl.SelectedIndex = 2;
                ActivationTabControl.SelectedItem = ActivateWithPin;
                ActivateWithPin.IsSelected = true;
                activateWithPinCtrl.SetPin(text);
                return true;
            }
            return false;
        }
        private void event_copyProductKey(object sender, RoutedEventArgs e)
        {
            // Copies the unformatted key, the same string the dialog binds as productKey.
            Clipboard.SetText(productKey);
            MessageBox.Show("Product key "+productKey+" copied to clipoard");

        }
    }
}
