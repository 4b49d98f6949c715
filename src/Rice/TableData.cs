/*
 * Keeps the latest JSON text per uuid in a static dictionary; a repeated uuid replaces the earlier
 * text.
 */
using System.Collections.Generic;

namespace PrintService.Rice
{
    public static class TableData
    {
        static Dictionary<string, string> _table = new Dictionary<string, string>();

        public static void UpdateTable(string uuid, string json)
        {
            _table[uuid] = json;
        }
    }
}
