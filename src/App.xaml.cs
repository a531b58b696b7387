using System.Windows;

namespace FenriLia;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
