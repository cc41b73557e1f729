/*
 * Plain classes that Dapper fills by matching column names to property names. Two of them also
 * decode a packed field: ScansOnFile is a mask computed by the requisites query, and Steps holds
 * one flag character per step.
 */
using System;

namespace Manager.Model.SqlTables
{
    public class ClientPotok
    {
        public string Phone { get; set; }
    }

    public class ClientPotokRequisites
    {
        public string Inn { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public string Surname { get; set; }
        public string Name { get; set; }
        public string Patron { get; set; }
        public string Email { get; set; }
        public string Plate { get; set; }
        public string LegalAddresssZipCode { get; set; }
        public string LegalAddressRegionName { get; set; }
        public string LegalAddressCity { get; set; }
        public string LegalAddressStreet { get; set; }
        public string LegalAddressHouse { get; set; }
        public string FactAddresssZipCode { get; set; }
        public string FactAddressRegionName { get; set; }
        public string FactAddressCity { get; set; }
        public string FactAddressStreet { get; set; }
        public string FactAddressHouse { get; set; }
        public string BankName { get; set; }
        public string BankBik { get; set; }
        public string BankCorrAccaunt { get; set; }
        public string BankAccaunt { get; set; }

        // Бит i установлен, если скан i есть в базе
        public long ScansOnFile { get; set; }

        /// <summary>
        /// Example: scans 0 and 8 give 1 + 256 = 257. For index 8, 257 shifts to 1 and reads true;
        /// for index 3, it shifts to 32 and reads false.
        /// </summary>
        public bool GetStatusDoc(int index)
        {
            return (ScansOnFile >> index & 1) == 1;
        }
    }

    public class ClientPotokComment
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime DateCreate { get; set; }
    }

    public class ClientSteps
    {
        // 11 символов, "1" — этап пройден
        public string Steps { get; set; }

        /// <summary>
        /// Example: "11010000001" gives true for indices 0, 1, 3 and 10; an index past the end of
        /// the string throws.
        /// </summary>
        public bool GetStep(int index)
        {
            return Steps[index] == '1';
        }
    }

    public class InvoiceOkep
    {
        public string Number { get; set; }
    }

    public class ClientPotokContract
    {
        public int Id { get; set; }
    }
}
