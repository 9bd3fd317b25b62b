using System.IO;
using System.Text;

namespace ColoService.Utils.PipeUtils
{
    // Reads and writes length-prefixed strings, so that one read returns exactly one written string.
    class StreamString
    {
        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;

        public StreamString(Stream ioStream)
        {
            reader = new BinaryReader(ioStream, Encoding.UTF8);
            writer = new BinaryWriter(ioStream, Encoding.UTF8);
        }

        public string ReadString()
        {
            return reader.ReadString();
        }

        public void WriteString(string outString)
        {
            writer.Write(outString);
            writer.Flush();
        }
    }
}
