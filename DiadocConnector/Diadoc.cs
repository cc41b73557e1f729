/*
 * Keeps the token, organization id and box id that Auth gets from the Diadoc API and passes them
 * to every later call, so Auth has to complete before anything else. Every operation runs its API
 * call through Try, and the result it falls back to is false, an empty list, an empty byte array
 * or a response with no documents. Auth, GetDocs, GetDocumentsFlows and SendDocument run on the
 * thread pool, while MyCounterAgents, Delete and LoadContent block the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Diadoc.Api;
using Diadoc.Api.Proto;
using Diadoc.Api.Proto.Documents;

namespace DiadocConnector
{
    /// <summary>
    /// Работа с Диадоком. Адрес API, логин и пароль берутся из appSettings программы.
    /// Ошибки не выбрасываются, а передаются в событие GetError; вызов тогда дает пустой результат.
    /// </summary>
    public class Diadoc
    {
        private readonly DiadocApi _api;
        /// <summary>
        /// Set by Auth; if it fails, these fields keep their earlier values, which are null before
        /// the first success.
        /// </summary>
        private string _token;
        private string _orgId;
        private string _boxId;

        /// <summary>
        /// For the Task-returning methods this fires on a thread-pool thread.
        /// </summary>
        public event EventHandler<string> GetError;

        public Diadoc(string apiClientId)
        {
            _api = new DiadocApi(apiClientId, ConfigurationManager.AppSettings["DiadocApiUrl"]);
        }

        public Task Auth()
        {
            return Task.Run(() => Try(() =>
            {
                _token = _api.Authenticate(ConfigurationManager.AppSettings["DiadocLogin"],
                    ConfigurationManager.AppSettings["DiadocPassword"]);
                // First throws when the account has no organization, and Try reports that like any
                // other error.
                var org = _api.GetMyOrganizations(_token).First();
                _orgId = org.OrgId;
                _boxId = org.BoxId;
                return true;
            }, false));
        }

        public List<OrzanizationInfo> MyCounterAgents()
        {
            return Try(() => _api.GetCounteragents(_token, _orgId)
                .Select(x => new OrzanizationInfo {Name = x.ShortName, Inn = x.Inn, BoxId = x.BoxId})
                .ToList(), new List<OrzanizationInfo>());
        }

        public Task<List<Document>> GetDocs(string filterCategory, string counteragentBoxId)
        {
            return Task.Run(() => Try(() => _api.GetDocuments(_token, _boxId, filterCategory, counteragentBoxId),
                new List<Document>()));
        }

        public Task<GetDocflowBatchResponse> GetDocumentsFlows(List<Document> docs)
        {
            var ids = docs.Select(x => new DocumentId {MessageId = x.MessageId, EntityId = x.EntityId}).ToList();
            // The fallback has an empty Documents list, so callers can search it without a null
            // check.
            return Task.Run(() => Try(() => _api.GetDocflows(_token, _boxId, ids),
                new GetDocflowBatchResponse {Documents = new List<DocumentWithDocflow>()}));
        }

        public string GetDocumentStatus(DocumentWithDocflow flow)
        {
            // A null flow and a flow with no status both give the fixed text.
            return flow?.DocflowStatus ?? "Статус неизвестен";
        }

        public void Delete(Document doc)
        {
            Try(() =>
            {
                _api.Delete(_token, _boxId, doc.MessageId, doc.EntityId);
                return true;
            }, false);
        }

        public byte[] LoadContent(Document doc)
        {
            return Try(() => _api.GetEntityContent(_token, _boxId, doc.MessageId, doc.EntityId), new byte[0]);
        }

        /// <summary>
        /// Отправляет файл контрагенту с названием agentName; true, если отправлен
        /// </summary>
        public Task<bool> SendDocument(string agentName, string fileName, byte[] content)
        {
            return Task.Run(() => Try(() =>
            {
                // The recipient is matched by exact ShortName; no match makes First throw, so the
                // result is false plus a GetError message.
                var agent = _api.GetCounteragents(_token, _orgId).First(x => x.ShortName == agentName);
                _api.PostMessage(_token, new MessageToPost
                {
                    FromBoxId = _boxId,
                    ToBoxId = agent.BoxId,
                    FileName = fileName,
                    Content = content
                });
                return true;
            }, false));
        }

        /// <summary>
        /// A failure gives the same value as a genuine empty result, so only GetError tells them
        /// apart.
        /// </summary>
        private T Try<T>(Func<T> call, T empty)
        {
            try
            {
                return call();
            }
            catch (Exception e)
            {
                GetError?.Invoke(this, e.Message);
                return empty;
            }
        }
    }
}
