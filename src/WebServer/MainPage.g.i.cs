// Stands in for the MainPage.g.i.cs that UWP's XAML compiler generates from MainPage.xaml:
// the x:Name fields and InitializeComponent.
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace WebServer
{
    partial class MainPage
    {
        private TextBlock txtWebServerStatus;
        private TextBlock txtRequest;

        private void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("ms-appx:///MainPage.xaml"));
        }
    }
}
