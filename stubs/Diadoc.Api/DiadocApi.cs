// Stand-in for Kontur's Diadoc SDK client and the Diadoc server, which can't be had here.
// The server's data (organizations, logins, each box's documents) lives in an XML file on this
// machine; the API address given to the constructor is that file's path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Diadoc.Api.Proto;
using Diadoc.Api.Proto.Documents;

namespace Diadoc.Api
{
    public class DiadocApi
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DiadocData));
        private readonly string _dataFile;
        /// <summary>
        /// Tokens live only in this instance's memory, so another DiadocApi instance refuses them,
        /// unlike real server-issued tokens.
        /// </summary>
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>(); // токен -> OrgId

        /// <summary>
        /// In this stub apiClientId is ignored and apiUrl is read as a local XML file's path. The
        /// real client sends the id with its requests to a server at that URL.
        /// </summary>
        public DiadocApi(string apiClientId, string apiUrl)
        {
            _dataFile = apiUrl;
        }

        public string Authenticate(string login, string password)
        {
            var user = Load().Users.FirstOrDefault(x => x.Login == login && x.Password == password);
            if (user == null) throw new UnauthorizedAccessException("Неверный логин или пароль");
            var token = Guid.NewGuid().ToString();
            _sessions[token] = user.OrgId;
            return token;
        }

        public List<Organization> GetMyOrganizations(string authToken)
        {
            var orgId = Session(authToken);
            return Load().Organizations.Where(x => x.OrgId == orgId).ToList();
        }

        public List<Organization> GetCounteragents(string authToken, string myOrgId)
        {
            if (Session(authToken) != myOrgId) throw new UnauthorizedAccessException("Нет доступа к организации " + myOrgId);
            return Load().Organizations.Where(x => x.OrgId != myOrgId).ToList();
        }

        // filterCategory: "Any.<класс>", где класс Inbound, Outbound или Deleted.
        public List<Document> GetDocuments(string authToken, string boxId, string filterCategory, string counteragentBoxId)
        {
            // Only the part after the dot is used here; the document-type part before it, which
            // the real service filters on, is ignored.
            var documentClass = filterCategory.Substring(filterCategory.IndexOf('.') + 1);
            return Open(authToken, boxId).Documents
                .Where(x => x.BoxId == boxId && (counteragentBoxId == null || x.CounteragentBoxId == counteragentBoxId))
                .Where(x => documentClass == "Deleted" ? x.IsDeleted : !x.IsDeleted && x.DocumentClass == documentClass)
                .OrderByDescending(x => x.SendTimestamp)
                .ToList();
        }

        public GetDocflowBatchResponse GetDocflows(string authToken, string boxId, List<DocumentId> documentIds)
        {
            return new GetDocflowBatchResponse
            {
                Documents = Open(authToken, boxId).Documents
                    .Where(x => x.BoxId == boxId && documentIds.Any(id => id.MessageId == x.MessageId && id.EntityId == x.EntityId))
                    .Select(x => new DocumentWithDocflow
                    {
                        DocumentId = new DocumentId {MessageId = x.MessageId, EntityId = x.EntityId},
                        DocflowStatus = x.DocflowStatus
                    })
                    .ToList()
            };
        }

        public void Delete(string authToken, string boxId, string messageId, string entityId)
        {
            var data = Open(authToken, boxId);
            Find(data, boxId, messageId, entityId).IsDeleted = true;
            Save(data);
        }

        public byte[] GetEntityContent(string authToken, string boxId, string messageId, string entityId)
        {
            return Find(Open(authToken, boxId), boxId, messageId, entityId).Content;
        }

        // Документ ложится в исходящие ящика отправителя и во входящие ящика получателя.
        public void PostMessage(string authToken, MessageToPost message)
        {
            var data = Open(authToken, message.FromBoxId);
            if (data.Organizations.All(x => x.BoxId != message.ToBoxId))
                throw new KeyNotFoundException("Ящик получателя не найден: " + message.ToBoxId);
            var messageId = Guid.NewGuid().ToString();
            data.Documents.Add(Posted(message, messageId, message.FromBoxId, message.ToBoxId, "Outbound", "Отправлен"));
            data.Documents.Add(Posted(message, messageId, message.ToBoxId, message.FromBoxId, "Inbound", "Получен"));
            Save(data);
        }

        private static Document Posted(MessageToPost message, string messageId, string boxId, string counteragentBoxId,
            string documentClass, string status)
        {
            return new Document
            {
                MessageId = messageId,
                EntityId = messageId + ".1",
                BoxId = boxId,
                CounteragentBoxId = counteragentBoxId,
                DocumentClass = documentClass,
                Title = Path.GetFileNameWithoutExtension(message.FileName),
                FileName = message.FileName,
                SendTimestamp = DateTime.Now,
                DocflowStatus = status,
                Content = message.Content
            };
        }

        private static Document Find(DiadocData data, string boxId, string messageId, string entityId)
        {
            var document = data.Documents.FirstOrDefault(x => x.BoxId == boxId && x.MessageId == messageId && x.EntityId == entityId);
            if (document == null) throw new KeyNotFoundException("Документ не найден: " + messageId);
            return document;
        }

        private string Session(string authToken)
        {
            string orgId;
            if (authToken != null && _sessions.TryGetValue(authToken, out orgId)) return orgId;
            throw new UnauthorizedAccessException("Требуется авторизация");
        }

        private DiadocData Open(string authToken, string boxId)
        {
            var orgId = Session(authToken);
            var data = Load();
            if (data.Organizations.Any(x => x.OrgId == orgId && x.BoxId == boxId)) return data;
            throw new UnauthorizedAccessException("Нет доступа к ящику " + boxId);
        }

        private DiadocData Load()
        {
            using (var stream = File.OpenRead(_dataFile))
                return (DiadocData) Serializer.Deserialize(stream);
        }

        private void Save(DiadocData data)
        {
            using (var stream = File.Create(_dataFile))
                Serializer.Serialize(stream, data);
        }
    }

    [XmlRoot("Diadoc")]
    public class DiadocData
    {
        public List<Organization> Organizations { get; set; }
        public List<User> Users { get; set; }
        public List<Document> Documents { get; set; }
    }

    public class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string OrgId { get; set; }
    }
}
