namespace MaintLib
{
    /// <summary>
    /// Text form of a file hash, so that the maintenance client and the server compare the hashes
    /// of a transferred file as strings.
    /// </summary>
    public static class CRC32
    {
        public static string ByteArray2String(byte[] data)
        {
            var sb = new System.Text.StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
