/*
 * Main window whose create-project button opens a CreateProjectWindow as a modal dialog owned by
 * this window.
 */
using System.Windows;

namespace dDo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			this.InitializeComponent();
		}

		private void CreateProject_Click(object sender, RoutedEventArgs e)
		{
			new CreateProjectWindow { Owner = this }.ShowDialog();
		}
	}
}
