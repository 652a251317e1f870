// Stands in for MainPage.g.cs, which the phone's build generates from MainPage.xaml.
using System;
using System.Windows;

namespace PicturePassword
{
    public partial class MainPage
    {
        internal PicturePasswordControl picPass;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/PicturePassword;component/MainPage.xaml", UriKind.Relative));
            picPass = (PicturePasswordControl)FindName("picPass");
        }
    }
}
