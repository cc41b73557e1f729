/*
 * A WPF window shows one client's card on two tabs. The passport tab is filled from IDataSource,
 * and the documents tab lists documents from an electronic document-exchange mailbox through the
 * DiadocConnector. The window is its own DataContext, so every property setter raises
 * PropertyChanged for the XAML bindings. Calls must come in a set order: Laded authenticates
 * _diadoc and fills _organizations, LoadPasport stores _clientRequisites and _clientInn, and only
 * then can LoadDocs build the list. _docs and ListDocsFull are parallel lists, and each row's
 * Index is its position in _docs, which the delete, open and download handlers use to reach the
 * real document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Diadoc.Api.Proto.Documents;
using DiadocConnector;
using Manager.Annotations;
using Manager.Model;
using Manager.Model.SqlTables;

namespace Manager.View
{
    /// <summary>
    /// Логика взаимодействия для AtpViewer.xaml
    /// </summary>
    public partial class AtpViewer : INotifyPropertyChanged
    {
        /// <summary>
        /// Parameterless loader run when its tab becomes active; each tab switch reruns it, so tab
        /// contents are refetched every time.
        /// </summary>
        private delegate void LoadInfo();

        private readonly int _clientId; // id клиента в базе
        /// <summary>
        /// Keys are TabControl.SelectedIndex values; SelectTab indexes the dictionary directly, so
        /// every tab in the control needs an entry here.
        /// </summary>
        private Dictionary<int, LoadInfo> Loads; // Для отслеживания вкладки которая активна
        /// <summary>
        /// Stays null until the window's Loaded handler (Laded) creates and authenticates it.
        /// </summary>
        private DiadocConnector.Diadoc _diadoc;
        private readonly IDataSource _dataSource;

        private List<string> _listDocs;
        /// <summary>
        /// Documents from the last LoadDocs, in the same order as the ListDocsFull rows.
        /// </summary>
        private List<Document> _docs;
        private string _clientInn;
        private ClientPotokRequisites _clientRequisites;
        private List<string> _boxes;
        private int _selectedBox;
        private List<DiadocTable> _listDocsFull;
        private bool _loadBox;
        private bool _sendVisibility;
        private List<string> _agents;
        private int _selectedAgent;
        private Diadoc.Api.Proto.Organization _org;
        /// <summary>
        /// Counteragents of the authenticated box, filled in Laded; SelectedAgent is an index into
        /// this list and into Agents, which is built from it in the same order.
        /// </summary>
        private List<OrzanizationInfo> _organizations;
        private bool _isDelButtonVisible;
        private string _shortClientName;
        private string _fullNameAndContact;
        private ClientPotok _client;
        private string _plateCar;
        private string _fullClientName;
        private string _legalAddress;
        private string _factAddress;
        private bool _addressesEquail;
        private bool _factAddressVisible;
        private string _bankRequisites;
        private List<CommentItem> _commentsList;
        private List<ClientPotokComment> _comments;
        private bool _showDeletedComments;
        /// <summary>
        /// Eleven flags, indices 0 to 10, filled by LoadPasport.
        /// </summary>
        private bool[] _steps;
        private string _invoiceNum;
        private bool[] _docsScan;
        private string _contractNum;

        /// <summary>
        /// InitializeComponent runs before DataContext is set, and the properties are assigned
        /// after it, so their change notifications reach bindings that already exist.
        /// </summary>
        public AtpViewer(int clientId, IDataSource dataSource)
        {
            _clientId = clientId;
            _dataSource = dataSource;
            InitializeComponent();
            DataContext = this;

            Loads = new Dictionary<int, LoadInfo>
            {
                {0, LoadPasport},
                {1, LoadDocs},
            };

            // Box names offered in the UI; SelectedBox is later turned back into a class through
            // DocumentClass.GetClass.
            Boxes = DocumentClass.GetClassesList();
            IsDelButtonVisible = false;
        }

        public bool IsDelButtonVisible
        {
            get { return _isDelButtonVisible; }
            set
            {
                _isDelButtonVisible = value;
                OnPropertyChanged();
            }
        }

        public int SelectedAgent
        {
            get { return _selectedAgent; }
            set
            {
                _selectedAgent = value;
                OnPropertyChanged();
            }
        }

        public bool SendVisibility
        {
            get { return _sendVisibility; }
            set
            {
                _sendVisibility = value;
                OnPropertyChanged();
            }
        }

        public List<string> Boxes
        {
            get { return _boxes; }
            set
            {
                _boxes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also drives the send controls: index 1 shows them and any other index hides them, e.g. 0
        /// gives SendVisibility false.
        /// </summary>
        public int SelectedBox
        {
            get { return _selectedBox; }
            set
            {
                _selectedBox = value;
                SendVisibility = value == 1;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When nothing is loaded, the getter hands out a new empty list that is not stored, so
        /// handlers can enumerate before the first load, but items added to it are lost.
        /// </summary>
        public List<DiadocTable> ListDocsFull
        {
            get { return _listDocsFull ?? new List<DiadocTable>(); }
            set
            {
                _listDocsFull = value;
                OnPropertyChanged();
            }
        }

        public bool LoadBox
        {
            get { return _loadBox; }
            set
            {
                _loadBox = value;
                OnPropertyChanged();
            }
        }

        public List<string> Agents
        {
            get { return _agents; }
            set
            {
                _agents = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the box filter as "Any." plus the selected class name and looks for the
        /// counteragent whose INN equals _clientInn. If no counteragent matches, a null box id is
        /// passed. It then fetches the documents and their flows and pairs each document with the
        /// flow whose MessageId matches. LoadBox stays true while this runs, and the delete button
        /// is hidden because the new rows start unchecked.
        /// </summary>
        private async void LoadDocs()
        {
            // Returns until LoadPasport has stored the requisites, so the documents tab stays
            // empty before the passport has loaded.
            if (_clientRequisites == null) return;
            LoadBox = true;
            var boxId = "Any." + DocumentClass.GetClass(SelectedBox);
            // Needs _organizations from Laded; if it is still null, this line throws.
            var agent = _organizations.FirstOrDefault(x => x.Inn == _clientInn);
            var docs = await _diadoc.GetDocs(boxId, agent?.BoxId);
            var flows = await _diadoc.GetDocumentsFlows(docs);
            var iter = 0;
            _docs = docs;
            // The query is enumerated once by ToList, so iter numbers the rows 0, 1, 2… in _docs
            // order; with three documents the rows get Index 0, 1 and 2.
            ListDocsFull = (from doc in docs
                select new {doc, fl = flows.Documents.FirstOrDefault(x => x.DocumentId.MessageId == doc.MessageId)})
                .Select(b => new DiadocTable
                {
                    IsChecked = false,
                    Title = b.doc.Title,
                    Status = _diadoc.GetDocumentStatus(b.fl),
                    Date = b.doc.SendTimestamp < DateTime.Parse("01.01.2000") ? "" : b.doc.SendTimestamp.ToString(),
                    Index = iter++
                }).ToList();
            // Cleared only after both awaits finish, so the busy state covers the whole fetch.
            LoadBox = false;
            IsDelButtonVisible = false;
        }

        /// <summary>
        /// Loads the requisites and client record and turns them into display text. A legal address
        /// comes out as zip, region and city on separate lines, then "street, house". The method
        /// then loads comments, step flags, document-scan flags, the invoice number and the
        /// contract id in sequence.
        /// </summary>
        private async void LoadPasport()
        {
            _clientRequisites = await _dataSource.GetPotokClientRequisites(_clientId);
            _client = await _dataSource.GetPotokClient(_clientId);
            // Starting INN for LoadDocs; ChangeOrg replaces it when the user picks another
            // counteragent.
            _clientInn = _clientRequisites.Inn;
            ShortClientName = _clientRequisites.ShortName;
            FullNameAndContact = _clientRequisites.Surname + " " + _clientRequisites.Name + " " +
                                 _clientRequisites.Patron + ", тел: " + _client.Phone + "\n" +
                                 _clientRequisites.Email;
            PlateCar = _clientRequisites.Plate;
            FullClientName = _clientRequisites.FullName;
            var str = new StringBuilder();
            str.Append(_clientRequisites.LegalAddresssZipCode);
            str.Append("\n");
            str.Append(_clientRequisites.LegalAddressRegionName);
            str.Append("\n");
            str.Append(_clientRequisites.LegalAddressCity);
            str.Append("\n");
            str.Append(_clientRequisites.LegalAddressStreet);
            str.Append(", ");
            str.Append(_clientRequisites.LegalAddressHouse);
            LegalAddress = str.ToString();
            str = new StringBuilder();
            str.Append(_clientRequisites.FactAddresssZipCode);
            str.Append("\n");
            str.Append(_clientRequisites.FactAddressRegionName);
            str.Append("\n");
            str.Append(_clientRequisites.FactAddressCity);
            str.Append("\n");
            str.Append(_clientRequisites.FactAddressStreet);
            str.Append(", ");
            str.Append(_clientRequisites.FactAddressHouse);
            FactAddress = str.ToString();
            // Plain string comparison of the two formatted blocks; the AddressesEquail setter
            // hides the fact address when they are the same.
            AddressesEquail = LegalAddress.Equals(FactAddress);

            str = new StringBuilder();
            str.Append(_clientRequisites.BankName);
            str.Append("\nБИК: ");
            str.Append(_clientRequisites.BankBik);
            str.Append("\nкор.счет: ");
            str.Append(_clientRequisites.BankCorrAccaunt);
            str.Append("\nсчет клиента: ");
            str.Append(_clientRequisites.BankAccaunt);
            BankRequisites = str.ToString();

            // Comments are cached here once; LoadComments only refilters this cached list.
            _comments = await _dataSource.GetPotokComment(_clientId);
            LoadComments();
            var steps = await _dataSource.GetClientsSteps(_clientId);
            Steps = new bool[11];
            DocsScan = new bool[11];
            // GetStep and GetStatusDoc are asked for positions 0 to 10, matching the array size of
            // 11.
            for (var i = 0; i < 11; ++i)
            {
                Steps[i] = steps.GetStep(i);
                DocsScan[i] = _clientRequisites.GetStatusDoc(i);
            }

            // The arrays were assigned before their elements were written, so the setters notified
            // while every value was still false; raising the event again makes bindings reread the
            // filled arrays.
            OnPropertyChanged(nameof(Steps));
            OnPropertyChanged(nameof(DocsScan));

            var invoice = await _dataSource.GetInvoiceOkep(_clientId);
            // A missing invoice or contract leaves the bound text null instead of throwing.
            InvoiceNum = invoice?.Number;
            var contract = await _dataSource.GetClientPotokContract(_clientId);
            ContractNum = contract?.Id.ToString();
        }

        /// <summary>
        /// Rebuilds CommentsList from _comments, so it needs LoadPasport to have run first.
        /// Comments with empty text are always skipped, and deleted ones appear only when
        /// ShowDeletedComments is on. Each item's Index is the comment's database Id, not its list
        /// position. A new list is assigned so the binding sees a changed reference.
        /// </summary>
        private void LoadComments()
        {
            var commentList = new List<CommentItem>();
            foreach (var com in _comments)
            {
                if (com.Text.IsNullOrEmpty()) continue;
                if (com.IsDeleted && !ShowDeletedComments) continue;
                commentList.Add(new CommentItem
                {
                    Date = com.DateCreate.ToShortDateString(),
                    Content = com.Text,
                    Index = com.Id,
                    IsDeleted = com.IsDeleted
                });
            }

            CommentsList = commentList;
        }

        public string ContractNum
        {
            get { return _contractNum; }
            set
            {
                _contractNum = value;
                OnPropertyChanged();
            }
        }

        public bool[] DocsScan
        {
            get { return _docsScan; }
            set
            {
                _docsScan = value;
                OnPropertyChanged();
            }
        }

        public string InvoiceNum
        {
            get { return _invoiceNum; }
            set
            {
                _invoiceNum = value;
                OnPropertyChanged();
            }
        }

        public bool[] Steps
        {
            get { return _steps; }
            set
            {
                _steps = value;
                OnPropertyChanged();
            }
        }

        public bool ShowDeletedComments
        {
            get { return _showDeletedComments; }
            set
            {
                _showDeletedComments = value;
                OnPropertyChanged();
            }
        }

        public List<CommentItem> CommentsList
        {
            get { return _commentsList; }
            set
            {
                _commentsList = value;
                OnPropertyChanged();
            }
        }

        public string BankRequisites
        {
            get { return _bankRequisites; }
            set
            {
                _bankRequisites = value;
                OnPropertyChanged();
            }
        }

        public bool FactAddressVisible
        {
            get { return _factAddressVisible; }
            set
            {
                _factAddressVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting it also sets FactAddressVisible to the opposite value, so equal addresses hide
        /// the fact address block.
        /// </summary>
        public bool AddressesEquail
        {
            get { return _addressesEquail; }
            set
            {
                _addressesEquail = value;
                FactAddressVisible = !value;
                OnPropertyChanged();
            }
        }

        public string FactAddress
        {
            get { return _factAddress; }
            set
            {
                _factAddress = value;
                OnPropertyChanged();
            }
        }

        public string LegalAddress
        {
            get { return _legalAddress; }
            set
            {
                _legalAddress = value;
                OnPropertyChanged();
            }
        }

        public string FullClientName
        {
            get { return _fullClientName; }
            set
            {
                _fullClientName = value;
                OnPropertyChanged();
            }
        }

        public string PlateCar
        {
            get { return _plateCar; }
            set
            {
                _plateCar = value;
                OnPropertyChanged();
            }
        }

        public string ShortClientName
        {
            get { return _shortClientName; }
            set
            {
                _shortClientName = value;
                OnPropertyChanged();
            }
        }

        public string FullNameAndContact
        {
            get { return _fullNameAndContact; }
            set
            {
                _fullNameAndContact = value;
                OnPropertyChanged();
            }
        }


        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Creates the connector and shows every GetError message in a message box. It
        /// authenticates before any other call, then loads counteragents on a pool thread so the
        /// window stays responsive. Afterwards it selects the first counteragent.
        /// </summary>
        private async void Laded(object sen, RoutedEventArgs e)
        {
            _diadoc = new DiadocConnector.Diadoc("<DIADOC_API_CLIENT_ID>");
            _diadoc.GetError += (object sender, string s) =>
            {
                MessageBox.Show(s, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
            };
            await _diadoc.Auth();
            await Task.Run(() =>
            {
                _organizations = _diadoc.MyCounterAgents();
                Agents = _organizations.Select(x => x.Name).ToList();
            });
            SelectedAgent = 0;
        }

        /// <summary>
        /// SelectionChanged is a routed event that also bubbles up from ComboBoxes and ListBoxes
        /// inside the tabs; checking Source keeps those from rerunning a tab loader.
        /// </summary>
        private void SelectTab(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!(e.Source is System.Windows.Controls.TabControl)) return;
            var tab = (System.Windows.Controls.TabControl) sender;
            Loads[tab.SelectedIndex]();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Changing the box selection refetches the list for the new document class.
        /// </summary>
        private void ReloadBox(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadDocs();
        }

        private void SendDocument(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Выбор документа",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            var result = dialog.ShowDialog();
            // Returns when the dialog is cancelled or closed (false) and also when it returns
            // null.
            if (!result ?? true) return;
            // The chosen file goes to the currently selected counteragent, identified by name.
            var sendDialog = new SendDocumentToDiadoc(_diadoc)
            {
                FileToSend = dialog.FileName,
                Agent = _organizations[SelectedAgent].Name,
            };
            result = sendDialog.ShowDialog();
            // The list is refreshed only when the send dialog reports success.
            if (result != null && (bool) result)
                LoadDocs();
        }

        /// <summary>
        /// Switches the INN that LoadDocs matches against, so the list shows the box of the newly
        /// selected counteragent.
        /// </summary>
        private void ChangeOrg(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            _clientInn = _organizations[SelectedAgent].Inn;
            LoadDocs();
        }

        /// <summary>
        /// Each checked row's Index picks its document out of _docs, and the deletions are issued
        /// one by one before a single reload rebuilds the rows.
        /// </summary>
        private void DeleteDocs(object sender, RoutedEventArgs e)
        {
            foreach (var doc in ListDocsFull)
            {
                if(!doc.IsChecked) continue;
                _diadoc.Delete(_docs[doc.Index]);
            }
            LoadDocs();
        }

        private void SelectDoc(object sender, RoutedEventArgs e)
        {
            // The CheckBox Tag is cast to int and used as a position in ListDocsFull, so it must
            // hold the row's Index.
            ListDocsFull[(int) (sender as System.Windows.Controls.CheckBox).Tag].IsChecked = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
            // The delete button stays visible while at least one row is checked.
            IsDelButtonVisible = ListDocsFull.Any(doc=> doc.IsChecked);
        }

        /// <summary>
        /// Writes the document content to a file named after the document's file name in the
        /// current working directory and opens it with the shell's default program. It waits on a
        /// pool thread for that program to exit and then deletes the file. When Process.Start
        /// returns null because no new process was started, the method returns early and the file
        /// stays on disk.
        /// </summary>
        private async void ClickDocument(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = (DiadocTable) (sender as System.Windows.Controls.ListBox).SelectedItem;
            if (item == null) return;
            var content = _diadoc.LoadContent(_docs[item.Index]);
            var fileName = Path.GetFileName(_docs[item.Index].FileName);
            File.WriteAllBytes(fileName, content);
            var process = Process.Start(fileName);
            if (process == null) return;
            await Task.Run(() => process.WaitForExit());
            File.Delete(fileName);
        }

        /// <summary>
        /// Shows one save dialog for each checked row in list order. The content is fetched before
        /// its dialog opens, so it is downloaded even if that dialog is then cancelled.
        /// </summary>
        private void DownloadDocs(object sender, RoutedEventArgs e)
        {
            foreach (var item in ListDocsFull)
            {
                if (!item.IsChecked) continue;
                var content = _diadoc.LoadContent(_docs[item.Index]);
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Сохранить документ",
                    FileName = Path.GetFileName(_docs[item.Index].FileName),
                };
                var res = dialog.ShowDialog();
                if (res != null && (bool) res)
                    File.WriteAllBytes(dialog.FileName, content);
            }
        }

        private void ViewPlateClick(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Refilters the cached comments when the show-deleted checkbox changes, with no new
        /// database call.
        /// </summary>
        private void ShowCommentCheckChange(object sender, RoutedEventArgs e)
        {
            LoadComments();
        }

        private void NewComment(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The button's Tag must be a string holding an integer scan number, which is passed to
        /// GetScan. The wait cursor covers the fetch and is restored only after the image viewer is
        /// closed.
        /// </summary>
        private async void ViewClick(object sender, RoutedEventArgs e)
        {
            var tag = (sender as System.Windows.Controls.Button)?.Tag;
            if (tag == null) return;
            Cursor = System.Windows.Input.Cursors.Wait;
            var view = new ImageViewer(await _dataSource.GetScan(_clientId, int.Parse((string) tag)));
            view.ShowDialog();
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void SelectComment(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }
    }
}
