using System.Windows;

namespace GnssChipTest.View
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// Данный раздел приложения предназначен для управления отображением.
    /// В случае, если разделение бизнес-логики и представления должно быть 
    /// строгим, то кода в данном разделе быть не должно (только конструктор по умолчанию).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
