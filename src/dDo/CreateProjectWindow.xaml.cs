/*
 * WPF window whose constructor only builds the layout declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using DeployLX.Licensing.v5;
using System.Runtime.Serialization.Formatters.Binary;

namespace dDo
{
	/// <summary>
	/// Interaction logic for CreateProjectWindow.xaml
	/// </summary>
	public partial class CreateProjectWindow : Window
	{
		
		public CreateProjectWindow()
		{
			// Loads the XAML, so its named controls exist only after this call.
			this.InitializeComponent();
		}
    }
}
