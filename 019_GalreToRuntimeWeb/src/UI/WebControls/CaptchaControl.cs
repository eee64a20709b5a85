using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Shows a captcha image drawn by the <see cref="BinaryLargeObjectHttpHandler"/>; the text travels encrypted in the image URL.
    /// </summary>
    public class CaptchaControl : Image
    {
        // The key lives as long as the application domain, so a URL only decrypts in the process that built it.
        private static readonly byte[] _key = NewKey();

        private static byte[] NewKey()
        {
            byte[] key = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }

        /// <summary>
        /// Gets or sets the text to show.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the warp and noise options of the image.
        /// </summary>
        public CaptchaImageOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the path of the handler; null means the default path.
        /// </summary>
        public string HandlerPath { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            int width = Width.IsEmpty ? -1 : (int)Width.Value;
            int height = Height.IsEmpty ? -1 : (int)Height.Value;
            ImageUrl = BinaryLargeObjectHttpHandler.BuildUrl(HandlerPath, BinaryLargeObjectUrlType.Captcha, null, null, Encrypt(Text), null, null, null, null, width, height, (int)Options);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Encrypts a captcha text for a handler URL.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    byte[] all = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, all, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, all, aes.IV.Length, cipher.Length);
                    // URL-safe base64: a '+' would come back as a space once the handler decodes the query.
                    return Convert.ToBase64String(all).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
            }
        }

        /// <summary>
        /// Decrypts the captcha text carried by a handler URL.
        /// </summary>
        public static string Decrypt(EditableUri url)
        {
            if (url == null)
                throw new ArgumentNullException("url");

            string value = url.Parameters.GetValue<string>(BinaryLargeObjectHttpHandler.FileNameParameterName, null);
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            string base64 = value.Replace('-', '+').Replace('_', '/');
            byte[] all = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(all, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] data = decryptor.TransformFinalBlock(all, iv.Length, all.Length - iv.Length);
                    return Encoding.UTF8.GetString(data);
                }
            }
        }
    }
}
