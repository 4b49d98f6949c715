/*
 * Tests the hand-written JSON parser: items read from parsed text, nested values with every
 * escape, and the position reported for malformed text.
 */
using PrintService.JSON;
using PrintService.Model;
using Xunit;

namespace PrintService.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ReceiptItemsFromParsedText()
        {
            var items = JObject.Parse("[{\"Name\": \"Fried rice\", \"Quantity\": 2, \"Price\": 7},\n {\"Name\": \"Tea\", \"Quantity\": 1, \"Price\": 1.25}]").ArrayValue;
            var rice = ReceiptItem.fromJObject(items[0]);
            var tea = ReceiptItem.fromJObject(items[1]);
            Assert.Equal("Fried rice", rice.Name);
            Assert.Equal(2, rice.Quantity);
            Assert.Equal(7m, rice.ExtendedPrice);
            Assert.Equal(1.25m, tea.ExtendedPrice);
        }

        [Fact]
        public void NestedValuesAndEscapes()
        {
            var json = JObject.Parse("{\"a\": {\"b\": [true, false, null, -1.5e2]}, \"s\": \"q\\\"\\\\\\/\\b\\f\\n\\r\\t\\u00e9\"}");
            var array = json.ObjectValue["a"].ObjectValue["b"].ArrayValue;
            Assert.True(array[0].BooleanValue);
            Assert.Equal(JObjectKind.Boolean, array[1].Kind);
            Assert.False(array[1].BooleanValue);
            Assert.Equal(JObjectKind.Null, array[2].Kind);
            Assert.Equal(-150.0, array[3].FloatValue);
            Assert.Equal(-150, array[3].IntValue);
            Assert.Equal("q\"\\/\b\f\n\r\t\u00e9", json.ObjectValue["s"].StringValue);
        }

        /// <summary>
        /// Each position is where reading stopped: "[1 2]" fails at 3 expecting a comma, "{"a" 1}"
        /// fails at 5 expecting a colon, and "" fails at 0 at the end of the text.
        /// </summary>
        [Theory]
        [InlineData("", 0)]
        [InlineData("{\"a\" 1}", 5)]
        [InlineData("[1 2]", 3)]
        [InlineData("{\"a\": \"open}", 6)]
        [InlineData("[nul]", 1)]
        [InlineData("{} x", 3)]
        [InlineData("\"\\x\"", 2)]
        [InlineData("[1.2.3]", 1)]
        public void MalformedTextThrowsWithPosition(string text, int position)
        {
            var error = Assert.Throws<ParseError>(() => JObject.Parse(text));
            Assert.Equal(position, error.Position);
            Assert.NotEmpty(error.Message);
        }
    }
}
