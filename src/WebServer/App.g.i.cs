// Stands in for the App.g.i.cs that UWP's XAML compiler generates from App.xaml: Main and InitializeComponent.
using System;
using Windows.UI.Xaml;

namespace WebServer
{
    partial class App
    {
        static void Main(string[] args)
        {
            Application.Start(p => new App());
        }

        private void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("ms-appx:///App.xaml"));
        }
    }
}
