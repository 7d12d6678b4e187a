/*
 * Pairs a display text with a value; ToString returns Text, so list controls show Text while Value
 * carries the data.
 */
namespace TorlaTo
{
    /// <summary>
    /// 下拉框选项
    /// </summary>
    public class ItemObject
    {
        public string Text { get; set; }

        public string Value { get; set; }

        public ItemObject(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
