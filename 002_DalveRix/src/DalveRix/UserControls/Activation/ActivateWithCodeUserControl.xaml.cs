/*
 * Lets the user enter an activation code for the current product key and hands the code to the
 * owning ActivationDialog. The product key comes from ActivationLogic and is bound to the view
 * through a DataContext set to the control itself.
 */
using MireLio.Util;
using MireLio.Views.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls.Activation
{
    /// <summary>
    /// Interaction logic for ActivateWithCodeUserControl.xaml
    /// </summary>
    public partial class ActivateWithCodeUserControl : UserControl
    {
        public string productKey { get; set; }
        private readonly ActivationDialog activationDialog;
        private ActivationLogic activationLogic;
        public ActivateWithCodeUserControl(ActivationDialog activationDialog)
        {
            this.activationDialog = activationDialog;
            this.activationLogic = ActivationLogic.getInstance();
            this.productKey = activationLogic.getProductKey();
            InitializeComponent();
            this.DataContext = this; // this sets the binding and also update the view on the fly            
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // The typed text goes through Helpers.filterNumber before it is passed on; the
            // activation itself is done by activationDialog.activateApp.
            string activationCode = Helpers.filterNumber(this.tboxActivationCode.Text);
            activationDialog.activateApp(activationCode);
        }
    }
}
