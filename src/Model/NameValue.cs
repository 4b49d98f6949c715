/*
 * A labelled value for printing, with an optional nested font type and size, and a font reference
 * name.
 */
namespace PrintService.Model
{
    public class NameValue
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public NameValueOption Option { get; set; }
        public class NameValueOption
        {
            public string FontType { get; set; }
            public int FontSize { get; set; }
        }

        public string FontRefName { get; set; }
    }
}
