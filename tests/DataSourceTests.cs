/*
 * Builds a throwaway SQLite database in a temp file from Schema.sql, fills it with two clients and
 * checks what SqliteDataSource reads back. Client 1 has a row in every table, including two
 * comments and two scans. Client 2 has only a phone and requisites, so it covers the empty cases.
 * xUnit creates a new instance, and so a fresh database, for each test, and Dispose deletes the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Manager.Model;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Manager.Tests
{
    /// <summary>
    /// Вкладка "Паспорт": данные карточки клиента из базы, сделанной по Schema.sql
    /// </summary>
    public class DataSourceTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();
        private readonly SqliteDataSource _dataSource;

        public DataSourceTests()
        {
            var connectionString = "Data Source=" + _file;
            using (var connection = new SqliteConnection(connectionString))
            {
                // Schema.sql has to sit next to the test binaries. The temp file starts empty, and
                // Dapper opens the connection itself to create the tables in it.
                connection.Execute(File.ReadAllText("Schema.sql"));
                Insert(connection, "ClientPotok", new {Id = 1, Phone = "+7 900 100-20-30"});
                Insert(connection, "ClientPotok", new {Id = 2, Phone = "+7 900 400-50-60"});
                Insert(connection, "ClientPotokRequisites", new
                {
                    ClientId = 1, Inn = "7709876543", ShortName = "ООО \"Автопоток\"", Surname = "Иванов",
                    LegalAddressCity = "Москва", FactAddressCity = "Химки", BankAccaunt = "40702810900000000001"
                });
                Insert(connection, "ClientPotokRequisites", new {ClientId = 2, Inn = "500100732259"});
                // This comment is inserted first but has the later DateCreate, so ORDER BY
                // DateCreate has to put it second.
                Insert(connection, "ClientPotokComment", new {ClientId = 1, Text = "Ошибка в номере", IsDeleted = true, DateCreate = "2026-11-05 09:00:00"});
                Insert(connection, "ClientPotokComment", new {ClientId = 1, Text = "Первый звонок", IsDeleted = false, DateCreate = "2026-11-02 10:30:00"});
                // Flags are set at indices 0, 1, 3 and 10, as the first test checks.
                Insert(connection, "ClientSteps", new {ClientId = 1, Steps = "11010000001"});
                Insert(connection, "InvoiceOkep", new {ClientId = 1, Number = "118"});
                Insert(connection, "ClientPotokContract", new {Id = 15, ClientId = 1});
                // Scans 0 and 8 make ScansOnFile 1 + 256 = 257.
                Insert(connection, "ClientPotokScan", new {ClientId = 1, Number = 0, Image = new byte[] {1}});
                Insert(connection, "ClientPotokScan", new {ClientId = 1, Number = 8, Image = new byte[] {8, 9}});
            }
            _dataSource = new SqliteDataSource(connectionString);
        }

        public void Dispose()
        {
            // Pooled connections keep the file open; clearing the pools first lets File.Delete
            // remove it.
            SqliteConnection.ClearAllPools();
            File.Delete(_file);
        }

        private static void Insert(SqliteConnection connection, string table, object row)
        {
            // Column names come from the anonymous object's property names, and values are bound
            // as same-named parameters, so each object has to use the table's column names.
            var columns = row.GetType().GetProperties().Select(x => x.Name).ToList();
            connection.Execute("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" +
                               string.Join(", ", columns.Select(x => "@" + x)) + ")", row);
        }

        [Fact]
        public async Task CardOfClientHoldsItsData()
        {
            var requisites = await _dataSource.GetPotokClientRequisites(1);
            Assert.Equal("7709876543", requisites.Inn);
            Assert.Equal("ООО \"Автопоток\"", requisites.ShortName);
            Assert.Equal("Иванов", requisites.Surname);
            Assert.Equal("Москва", requisites.LegalAddressCity);
            Assert.Equal("Химки", requisites.FactAddressCity);
            Assert.Equal("40702810900000000001", requisites.BankAccaunt);
            Assert.Equal("+7 900 100-20-30", (await _dataSource.GetPotokClient(1)).Phone);

            var comments = await _dataSource.GetPotokComment(1);
            Assert.Equal(new[] {"Первый звонок", "Ошибка в номере"}, comments.Select(x => x.Text));
            Assert.Equal(new[] {false, true}, comments.Select(x => x.IsDeleted));
            Assert.Equal(new DateTime(2026, 11, 2, 10, 30, 0), comments[0].DateCreate);

            var steps = await _dataSource.GetClientsSteps(1);
            Assert.Equal(new[] {0, 1, 3, 10}, Enumerable.Range(0, 11).Where(steps.GetStep));
            // Only bits 0 and 8 are set, matching the two stored scans.
            Assert.Equal(new[] {0, 8}, Enumerable.Range(0, 11).Where(requisites.GetStatusDoc));
            Assert.Equal(new byte[] {8, 9}, await _dataSource.GetScan(1, 8));

            Assert.Equal("118", (await _dataSource.GetInvoiceOkep(1)).Number);
            Assert.Equal(15, (await _dataSource.GetClientPotokContract(1)).Id);
        }

        [Fact]
        public async Task ClientWithoutInvoiceContractAndScansGivesNone()
        {
            var requisites = await _dataSource.GetPotokClientRequisites(2);
            // A client with no scans sums to NULL, which has to read as an empty mask.
            Assert.DoesNotContain(Enumerable.Range(0, 11), requisites.GetStatusDoc);
            // Missing rows give null rather than throwing.
            Assert.Null(await _dataSource.GetInvoiceOkep(2));
            Assert.Null(await _dataSource.GetClientPotokContract(2));
            Assert.Empty(await _dataSource.GetPotokComment(2));
        }
    }
}
