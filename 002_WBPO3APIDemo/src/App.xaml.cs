namespace WBP_O3_API_Demo
{
    using System.Windows;

    /// <summary>
    /// App.xaml 的互動邏輯：啟動時開啟 MainWindow
    /// </summary>
    public partial class App : Application
    {
    }
}
