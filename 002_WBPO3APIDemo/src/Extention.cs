/*
 * Extension methods that change a RichTextBox by working on the whole FlowDocument rather than
 * appending to it.
 */
namespace WBP_O3_API_Demo
{
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// RichTextBox 的輔助方法
    /// </summary>
    public static class Extention
    {
        /// <summary>
        /// 清除後只顯示這段文字
        /// </summary>
        public static void SetText(this RichTextBox richTextBox, string text)
        {
            // Clearing first drops every earlier block, so the box ends up showing only the one
            // new paragraph.
            richTextBox.Document.Blocks.Clear();
            richTextBox.Document.Blocks.Add(new Paragraph(new Run(text)));
        }

        public static void Clear(this RichTextBox richTextBox)
        {
            richTextBox.Document.Blocks.Clear();
        }
    }
}
