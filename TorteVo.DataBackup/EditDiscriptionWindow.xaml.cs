/*
 * A modal dialog for editing one backup record's description, bound to the DataBackupViewModel and
 * owner window passed in. On load the text box is filled from the view model; OK copies the text
 * back and returns DialogResult true, while Cancel and the close button return false and leave the
 * view model unchanged. Dragging the title grid moves the window.
 */
using System.Windows;
using System.Windows.Input;
using TorteVo.DataBackup.ViewModel;

namespace TorteVo.DataBackup
{
    /// <summary>
    /// EditDiscriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EditDiscriptionWindow : Window
    {
        public EditDiscriptionWindow(DataBackupViewModel dbVM, Window owner)
        {
            InitializeComponent();
            this.DataContext = dbVM;
            this.Owner = owner;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DataBackupViewModel backupVM = this.DataContext as DataBackupViewModel;

            // The edited text reaches the view model only here, so a cancelled dialog keeps the
            // old description.
            backupVM.Discription = txtDiscription.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            // Minimizing the dialog would otherwise leave focus nowhere useful, so the owner
            // window is brought forward.
            this.Owner.Activate();
        }

        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as DataBackupViewModel;
            // With no DataContext of this type, the text box simply starts empty.
            if (vm != null)
            {
                this.txtDiscription.Text = vm.Discription;
            }
        }
    }
}
