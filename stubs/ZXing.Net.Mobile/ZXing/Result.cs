// Stand-in for the ZXing.Net.Mobile package: ZXing.Result, a decoded barcode.
using System;

namespace ZXing
{
    public partial class Result
    {
        /// <summary>
        /// ZXing.Net has no one-argument constructor; this stub-only one marks every code as
        /// CODE_128.
        /// </summary>
        public Result(string text)
            : this(text, BarcodeFormat.CODE_128)
        {
        }

        public Result(string text, BarcodeFormat format)
        {
            Text = text;
            BarcodeFormat = format;
            Timestamp = DateTime.UtcNow.Ticks;
        }

        public string Text { get; }

        public BarcodeFormat BarcodeFormat { get; }

        /// <summary>
        /// Here always the UTF-8 bytes of Text; in ZXing.Net these are the bytes the decoder read,
        /// which can differ from the text.
        /// </summary>
        public byte[] RawBytes => Text == null ? null : System.Text.Encoding.UTF8.GetBytes(Text);

        public long Timestamp { get; }

        public override string ToString() => Text;
    }
}
