/*
 * Stores the program's settings as one JSON object in a file beside the executable. The
 * constructor reads the file once into _values and picks the .NET type from each JSON token type.
 * Each typed property reads through Get with a default and writes through Set, and every write
 * rewrites the whole file. The property name is the key, so Port is saved as "Port".
 */
namespace PrintService.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PrintService.Print;

    /// <summary>
    /// Keeps the settings in PrintService.settings.json beside the program, a file that can be
    /// written by hand. Numbers, bools, strings and string lists are stored as they are; a font as
    /// {"Font": "Arial, 8pt, style=Bold"}.
    /// </summary>
    public class AppSettings : ISettings
    {
        private static readonly TypeConverter fontConverter = TypeDescriptor.GetConverter(typeof(Font));
        private readonly string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintService.settings.json");
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Used only as the source of default fonts for the four font properties.
        /// </summary>
        private readonly ReceiptGraphics _defaultFonts = new ReceiptGraphics();

        public AppSettings()
        {
            if (!File.Exists(_path))
            {
                // Without a file, every property returns its default until something is saved.
                return;
            }
            foreach (var pair in JObject.Parse(File.ReadAllText(_path)))
            {
                JToken value = pair.Value;
                // Any other token type falls to the string branch: a float such as 1.5 is kept as
                // the string "1.5", and a JSON null becomes a null entry that reads back as the
                // default.
                if (value.Type == JTokenType.Integer) _values[pair.Key] = value.ToObject<int>();
                else if (value.Type == JTokenType.Boolean) _values[pair.Key] = value.ToObject<bool>();
                else if (value.Type == JTokenType.Array) _values[pair.Key] = value.ToObject<List<string>>();
                else if (value.Type == JTokenType.Object) _values[pair.Key] = fontConverter.ConvertFromInvariantString((string)value["Font"]);
                else _values[pair.Key] = (string)value;
            }
        }

        public object GetSetting(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public bool SaveSetting(string key, object value)
        {
            // The value replaces any earlier one in memory and the file is rewritten at once; the
            // method always returns true.
            _values[key] = value;
            Write();
            return true;
        }

        public void DeleteSetting(string key)
        {
            _values.Remove(key);
            Write();
        }

        private void Write()
        {
            var json = new JObject();
            foreach (var pair in _values)
            {
                // Fonts are written back as {"Font": ...} so the constructor's object branch can
                // read them; every other value is serialized as it stands.
                json[pair.Key] = pair.Value is Font
                    ? new JObject { { "Font", fontConverter.ConvertToInvariantString(pair.Value) } }
                    : JToken.FromObject(pair.Value);
            }
            File.WriteAllText(_path, json.ToString(Formatting.Indented));
        }

        private T Get<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            object value = GetSetting(key);
            // The stored object is cast, not converted: "Port": "8080" in the file is kept as a
            // string, so reading Port throws InvalidCastException.
            return value == null ? defaultValue : (T)value;
        }

        private void Set(object value, [CallerMemberName] string key = null)
        {
            SaveSetting(key, value);
        }

        /// <summary>
        /// Renaming one of these properties changes its key in the file, so a value saved under the
        /// old name is no longer read.
        /// </summary>
        public string Address { get { return Get(""); } set { Set(value); } }
        public bool Checked { get { return Get(false); } set { Set(value); } }
        public bool CutPapar { get { return Get(false); } set { Set(value); } }
        public string Footer { get { return Get(""); } set { Set(value); } }
        public Font GeneralFont { get { return Get(_defaultFonts.GeneralFont); } set { Set(value); } }
        public Font TitleFont { get { return Get(_defaultFonts.TitleFont); } set { Set(value); } }
        public Font FooterFont { get { return Get(_defaultFonts.FooterFont); } set { Set(value); } }
        public Font ShopNameFont { get { return Get(_defaultFonts.ShopNameFont); } set { Set(value); } }
        public string Logo { get { return Get(""); } set { Set(value); } }
        public bool IsTaxInvoice { get { return Get(false); } set { Set(value); } }
        public string Language { get { return Get(""); } set { Set(value); } }
        public string LatestVersion { get { return Get(""); } set { Set(value); } }
        public int Port { get { return Get(8080); } set { Set(value); } }
        /// <summary>
        /// When the setting is unset, each read returns a new empty list, so adding to it saves
        /// nothing; assign the property instead.
        /// </summary>
        public List<string> PrinterNames { get { return Get(new List<string>()); } set { Set(value); } }
        public bool PrintCopy { get { return Get(false); } set { Set(value); } }
        public int PrintCopyDelay { get { return Get(0); } set { Set(value); } }
        public string ShopName { get { return Get(""); } set { Set(value); } }
        public bool SkipPrintingItemWithPrice0 { get { return Get(false); } set { Set(value); } }
        public int OffsetRight { get { return Get(0); } set { Set(value); } }
        public string TaxId { get { return Get(""); } set { Set(value); } }
        public string Telephone { get { return Get(""); } set { Set(value); } }
        public bool IsAutoStart { get { return Get(false); } set { Set(value); } }
        public bool SecondCashier { get { return Get(false); } set { Set(value); } }
        public bool OrderCheckerPaper { get { return Get(false); } set { Set(value); } }
        public string CheckerList { get { return Get(""); } set { Set(value); } }
        public bool MakeSound { get { return Get(false); } set { Set(value); } }
    }
}
