/*
 * Drives DiadocConnector.Diadoc against the XML-file stub, the way the documents tab uses it. Each
 * test copies DiadocData.xml to a temp file, points appSettings at it and authenticates, so writes
 * from Delete and SendDocument touch only that copy. Every GetError message is collected in
 * _errors, so tests can check both the success path and the fallback results after a failed login.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DiadocConnector;
using Xunit;

namespace Manager.Tests
{
    /// <summary>
    /// Вкладка "Документы": DiadocConnector над заглушкой Диадока, как его вызывает окно
    /// </summary>
    public class DiadocTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();
        private readonly List<string> _errors = new List<string>();

        public DiadocTests()
        {
            File.Copy("DiadocData.xml", _file, true);
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        // Настройки программы (appSettings), которые читает DiadocConnector
        private async Task<DiadocConnector.Diadoc> Connect(string password)
        {
            // Diadoc reads the URL in its constructor and the credentials in Auth, both from
            // AppSettings, so the test host's config is saved and the section refreshed before
            // either runs.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Clear();
            config.AppSettings.Settings.Add("DiadocApiUrl", _file);
            config.AppSettings.Settings.Add("DiadocLogin", "manager");
            config.AppSettings.Settings.Add("DiadocPassword", password);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");

            var diadoc = new DiadocConnector.Diadoc("test");
            diadoc.GetError += (sender, message) => _errors.Add(message);
            await diadoc.Auth();
            return diadoc;
        }

        // Как LoadDocs: документы ящика у контрагента и их статусы
        private static async Task<List<string>> List(DiadocConnector.Diadoc diadoc, int box, OrzanizationInfo agent)
        {
            // Box 0, 1 or 2 maps through DocumentClass to Inbound, Outbound or Deleted; a null
            // agent lists the box for all counteragents.
            var docs = await diadoc.GetDocs("Any." + DocumentClass.GetClass(box), agent?.BoxId);
            var flows = await diadoc.GetDocumentsFlows(docs);
            // Flows are matched to documents by MessageId; a document without a flow shows the
            // fixed unknown-status text.
            return docs.Select(doc => doc.Title + ": " + diadoc.GetDocumentStatus(
                flows.Documents.FirstOrDefault(x => x.DocumentId.MessageId == doc.MessageId))).ToList();
        }

        [Fact]
        public async Task OnLoadLogsInAndListsCounteragents()
        {
            var diadoc = await Connect("manager");
            var agents = diadoc.MyCounterAgents();
            // The stub keeps the file's order and leaves out the account's own organization.
            Assert.Equal(new[] {"ООО \"Автопоток\"", "ИП Петров П. П."}, agents.Select(x => x.Name));
            Assert.Equal(new[] {"7709876543", "500100732259"}, agents.Select(x => x.Inn));
            Assert.Empty(_errors);
        }

        [Fact]
        public async Task ListsDocumentsByBoxAndCounteragentWithStatus()
        {
            var diadoc = await Connect("manager");
            var agent = diadoc.MyCounterAgents().First(x => x.Inn == "7709876543");
            Assert.Equal(new[] {"Входящие", "Исходящие", "Удаленные"}, DocumentClass.GetClassesList());
            Assert.Equal(new[] {"Акт сверки: Требуется подпись"}, await List(diadoc, 0, agent));
            Assert.Equal(new[] {"Счет 118: Подписан контрагентом"}, await List(diadoc, 1, agent));
            // Without a counteragent, the incoming box also shows the document from the other
            // counteragent.
            Assert.Equal(new[] {"Акт сверки: Требуется подпись", "Договор поставки: Документооборот завершен"},
                await List(diadoc, 0, null));
            Assert.Equal("Статус неизвестен", diadoc.GetDocumentStatus(null));
        }

        [Fact]
        public async Task DeletedDocumentListsUnderDeleted()
        {
            var diadoc = await Connect("manager");
            var agent = diadoc.MyCounterAgents().First(x => x.Inn == "7709876543");
            // Single requires exactly one incoming document from this counteragent; after Delete
            // it appears only under the Deleted box.
            diadoc.Delete((await diadoc.GetDocs("Any.Inbound", agent.BoxId)).Single());
            Assert.Empty(await List(diadoc, 0, agent));
            Assert.Equal(new[] {"Акт сверки: Требуется подпись"}, await List(diadoc, 2, agent));
            Assert.Empty(_errors);
        }

        [Fact]
        public async Task LoadContentGivesStoredBytes()
        {
            var diadoc = await Connect("manager");
            // Outbound with no counteragent has to hold exactly one document.
            var doc = (await diadoc.GetDocs("Any.Outbound", null)).Single();
            Assert.Equal("Счет 118.txt", doc.FileName);
            Assert.Equal("Счет на оплату № 118 от 02.12.2026", Encoding.UTF8.GetString(diadoc.LoadContent(doc)));
        }

        [Fact]
        public async Task SentDocumentListsInOutgoingBox()
        {
            var diadoc = await Connect("manager");
            var agent = diadoc.MyCounterAgents().First(x => x.Inn == "500100732259");
            var content = Encoding.UTF8.GetBytes("Счет на оплату № 119");

            // The send goes to the agent's Name, which Diadoc matches against ShortName.
            Assert.True(await diadoc.SendDocument(agent.Name, "Счет 119.txt", content));

            // The stub adds the message to both boxes, so the sender's outgoing box now lists it
            // with status Отправлен.
            Assert.Equal(new[] {"Счет 119: Отправлен"}, await List(diadoc, 1, agent));
            var sent = (await diadoc.GetDocs("Any.Outbound", agent.BoxId)).Single();
            Assert.Equal(content, diadoc.LoadContent(sent));
            Assert.Empty(_errors);
        }

        [Fact]
        public async Task WrongPasswordReachesGetErrorAndCallsGiveEmptyResults()
        {
            // With a wrong password, Auth reports the stub's message and leaves the token null.
            var diadoc = await Connect("wrong");
            Assert.Equal("Неверный логин или пароль", Assert.Single(_errors));
            Assert.Empty(diadoc.MyCounterAgents());
            Assert.Empty(await diadoc.GetDocs("Any.Inbound", null));
            Assert.False(await diadoc.SendDocument("ИП Петров П. П.", "Счет 119.txt", new byte[] {1}));
            // There is one error each from Auth, MyCounterAgents, GetDocs and SendDocument,
            // because with no token every later call fails.
            Assert.Equal(4, _errors.Count);
        }
    }
}
