/*
 * Reads client-card data from a SQLite file with Dapper. It opens a new connection for each call
 * and disposes it when the query finishes. Single-row reads go through QueryFirst, which gives
 * null, or the type's default, when nothing matches. Where several rows can match, the ORDER BY
 * decides which one comes back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Manager.Model.SqlTables;
using Microsoft.Data.Sqlite;

namespace Manager.Model
{
    /// <summary>
    /// Данные клиентов из базы SQLite (схема в Schema.sql)
    /// </summary>
    public class SqliteDataSource : IDataSource
    {
        private readonly string _connectionString;

        public SqliteDataSource(string connectionString)
        {
            _connectionString = connectionString;
        }

        public Task<ClientPotokRequisites> GetPotokClientRequisites(int clientId)
        {
            // The subquery sums 1 << Number over the client's scans, so scans 0 and 8 give 257.
            // With no scans the sum is NULL, and the property stays 0, as the test for client 2
            // expects.
            return QueryFirst<ClientPotokRequisites>(
                "SELECT r.*, (SELECT SUM(1 << s.Number) FROM ClientPotokScan s WHERE s.ClientId = r.ClientId) AS ScansOnFile " +
                "FROM ClientPotokRequisites r WHERE r.ClientId = @clientId", new {clientId});
        }

        public Task<ClientPotok> GetPotokClient(int clientId)
        {
            return QueryFirst<ClientPotok>("SELECT * FROM ClientPotok WHERE Id = @clientId", new {clientId});
        }

        public async Task<List<ClientPotokComment>> GetPotokComment(int clientId)
        {
            using (var connection = new SqliteConnection(_connectionString))
                return (await connection.QueryAsync<ClientPotokComment>(
                    "SELECT * FROM ClientPotokComment WHERE ClientId = @clientId ORDER BY DateCreate", new {clientId})).ToList();
        }

        public Task<ClientSteps> GetClientsSteps(int clientId)
        {
            return QueryFirst<ClientSteps>("SELECT * FROM ClientSteps WHERE ClientId = @clientId", new {clientId});
        }

        public Task<InvoiceOkep> GetInvoiceOkep(int clientId)
        {
            // ORDER BY Id DESC makes the row with the highest Id win; the contract query works the
            // same way.
            return QueryFirst<InvoiceOkep>("SELECT * FROM InvoiceOkep WHERE ClientId = @clientId ORDER BY Id DESC", new {clientId});
        }

        public Task<ClientPotokContract> GetClientPotokContract(int clientId)
        {
            return QueryFirst<ClientPotokContract>("SELECT * FROM ClientPotokContract WHERE ClientId = @clientId ORDER BY Id DESC", new {clientId});
        }

        public Task<byte[]> GetScan(int clientId, int number)
        {
            // A scan that is not stored gives null.
            return QueryFirst<byte[]>("SELECT Image FROM ClientPotokScan WHERE ClientId = @clientId AND Number = @number",
                new {clientId, number});
        }

        private async Task<T> QueryFirst<T>(string sql, object parameters)
        {
            using (var connection = new SqliteConnection(_connectionString))
                return await connection.QueryFirstOrDefaultAsync<T>(sql, parameters);
        }
    }
}
