/*
 * Dialog that sends the file at FileToSend to the counteragent named Agent, through the Diadoc
 * connection it is given.
 */
using System.IO;
using System.Windows;

namespace Manager.View
{
    /// <summary>
    /// Подтверждение отправки документа контрагенту через Диадок
    /// </summary>
    public partial class SendDocumentToDiadoc
    {
        private readonly DiadocConnector.Diadoc _diadoc;

        public SendDocumentToDiadoc(DiadocConnector.Diadoc diadoc)
        {
            _diadoc = diadoc;
            InitializeComponent();
        }

        public string FileToSend { get; set; }

        public string Agent { get; set; }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        }

        private async void SendClick(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only on success, so a failed send leaves the dialog open and the
            // reason goes to GetError.
            if (await _diadoc.SendDocument(Agent, Path.GetFileName(FileToSend), File.ReadAllBytes(FileToSend)))
                DialogResult = true;
        }
    }
}
