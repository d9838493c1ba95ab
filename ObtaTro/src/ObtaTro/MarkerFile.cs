/*
 * Keeps a file open for writing, readable by other processes and deleted by the system once its
 * stream is closed.
 */
using System.IO;

namespace ObtaTro
{
    internal class MarkerFile
    {
        private FileStream myStream;

        public MarkerFile(string fileName)
        {
            myStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 4096,
                FileOptions.RandomAccess | FileOptions.DeleteOnClose);
        }

        public void write(string text)
        {
            // The writer is not disposed, since disposing it would close the stream and delete the
            // file.
            StreamWriter writer = new StreamWriter(myStream);
            writer.Write(text);
            writer.Flush();
        }
    }
}
