/*
 * Shows a splash image at startup and fades it out over three seconds while normal application
 * startup continues.
 */
using System;
using System.Windows;

namespace GarsaNex
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // 스플래시 화면 설정
            var splashScreen = new SplashScreen("/Images/splash.png");
            // Passing false turns off automatic closing, so the explicit timed Close below is what
            // removes the splash.
            splashScreen.Show(false);

            // 3초에 걸쳐 스플래시 화면 닫기
            splashScreen.Close(new TimeSpan(0, 0, 3));

            base.OnStartup(e);
        }
    }
}
