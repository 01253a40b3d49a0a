using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Zaldaren.IEUpdater
{
    public class MD5Util
    {
        public MD5Util()
        {
        }

        public string NewFilename { get; private set; }

        /// <summary>
        /// Streams longer than this many bytes (1024 × 1024) are not hashed. A stream of exactly
        /// 1048576 bytes is still hashed.
        /// </summary>
        const long MAX_LENGTH = 1048576; // 1 Megabyte

        private static string byteArrayToString(byte[] arrInput)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length; i++)
            {
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }

        public static string ComputeHash(string filename)
        {
            using (Stream input = File.OpenRead(filename))
            {
                return ComputeHash(input);
            }
        }

        public static string ComputeHash(Stream stream)
        {
            // Compute the file's hash.
            byte[] buffer = new byte[4096];

            // In order not to lock the file for longer than it takes to load
            // it into memory, we'll create a memory stream to calculate the
            // hash from, and then close the file.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                int bytesRead = 0;
                long totBytesRead = 0;

                // Read the stream into the memory stream.
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    memoryStream.Write(buffer, 0, bytesRead);

                    totBytesRead += bytesRead;
                    // The check runs after each 4096-byte chunk is buffered. Reading stops as soon
                    // as the total passes the limit, and the result is then an empty string.
                    if (totBytesRead > MAX_LENGTH)
                    {
                        return "";
                    }
                }

                // Writing left the position at the end. Without rewinding, the hash would cover no
                // bytes.
                memoryStream.Position = 0;

                byte[] retVal = new MD5CryptoServiceProvider().ComputeHash(memoryStream);

                return byteArrayToString(retVal);
            }
        }
    }
}
