/*
 * Plain key, value and type-name triple, with every part held as text.
 */
using SQLite;

namespace Logistik.Models
{
    public class LogistikPreferences
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        
    }
}
