using System.Configuration;
using System.Windows;
using Manager.Model;
using Manager.View;

namespace Manager
{
    /// <summary>
    /// Запуск: Manager.exe id_клиента — карточка клиента по базе из App.config
    /// </summary>
    public partial class App
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            var dataSource = new SqliteDataSource(ConfigurationManager.ConnectionStrings["Manager"].ConnectionString);
            new AtpViewer(int.Parse(e.Args[0]), dataSource).Show();
        }
    }
}
