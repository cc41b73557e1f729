/*
 * Holds one row of the document list: a check flag, title, status, date text and position.
 */
namespace Manager.Model
{
    /// <summary>
    /// Строка списка документов Диадока
    /// </summary>
    public class DiadocTable
    {
        public bool IsChecked { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string Date { get; set; }
        public int Index { get; set; }
    }
}
