// Stand-in for the Diadoc SDK's message types: only the members that DiadocConnector calls.
using System;
using System.Collections.Generic;

namespace Diadoc.Api.Proto
{
    public class Organization
    {
        public string OrgId { get; set; }
        public string Inn { get; set; }
        public string ShortName { get; set; }
        public string BoxId { get; set; }
    }

    public class DocumentId
    {
        public string MessageId { get; set; }
        public string EntityId { get; set; }
    }

    public class DocumentWithDocflow
    {
        public DocumentId DocumentId { get; set; }
        public string DocflowStatus { get; set; }
    }

    public class GetDocflowBatchResponse
    {
        public List<DocumentWithDocflow> Documents { get; set; }
    }

    public class MessageToPost
    {
        public string FromBoxId { get; set; }
        public string ToBoxId { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }
}

namespace Diadoc.Api.Proto.Documents
{
    public class Document
    {
        public string MessageId { get; set; }
        public string EntityId { get; set; }
        public string BoxId { get; set; }
        public string CounteragentBoxId { get; set; }
        public string DocumentClass { get; set; }
        public bool IsDeleted { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public DateTime SendTimestamp { get; set; }
        public string DocflowStatus { get; set; }
        public byte[] Content { get; set; }
    }
}
