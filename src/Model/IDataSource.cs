/*
 * Lists the asynchronous reads a client card needs, each keyed by client id, with GetScan also
 * taking the scan's number. In SqliteDataSource a missing row gives null rather than an exception.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Manager.Model.SqlTables;

namespace Manager.Model
{
    /// <summary>
    /// Данные клиентов для карточки клиента
    /// </summary>
    public interface IDataSource
    {
        Task<ClientPotokRequisites> GetPotokClientRequisites(int clientId);
        Task<ClientPotok> GetPotokClient(int clientId);
        Task<List<ClientPotokComment>> GetPotokComment(int clientId);
        Task<ClientSteps> GetClientsSteps(int clientId);
        Task<InvoiceOkep> GetInvoiceOkep(int clientId);
        Task<ClientPotokContract> GetClientPotokContract(int clientId);
        Task<byte[]> GetScan(int clientId, int number);
    }
}
