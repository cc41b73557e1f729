using System.Collections.Generic;
using System.Linq;

namespace DiadocConnector
{
    /// <summary>
    /// Ящики документов: название для окна и класс документов Диадока для фильтра "Any.класс"
    /// </summary>
    public static class DocumentClass
    {
        private static readonly string[] Names = {"Входящие", "Исходящие", "Удаленные"};
        private static readonly string[] Classes = {"Inbound", "Outbound", "Deleted"};

        public static List<string> GetClassesList()
        {
            return Names.ToList();
        }

        public static string GetClass(int index)
        {
            return Classes[index];
        }
    }
}
