using System;
using System.IO;

namespace ManagerAP.View
{
    /// <summary>
    /// Wraps a stream being uploaded and reports after every read how many bytes have been read of
    /// its length.
    /// </summary>
    public class StreamWithProgress : Stream
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public long BytesRead { get; private set; }
            public long Length { get; private set; }

            public ProgressChangedEventArgs(long bytesRead, long length)
            {
                BytesRead = bytesRead;
                Length = length;
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        private readonly Stream m_stream;
        private long m_bytesRead = 0;

        public StreamWithProgress(Stream stream)
        {
            m_stream = stream;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = m_stream.Read(buffer, offset, count);
            m_bytesRead += read;
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(m_bytesRead, m_stream.Length));
            }
            return read;
        }

        public override bool CanRead { get { return m_stream.CanRead; } }
        public override bool CanSeek { get { return m_stream.CanSeek; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return m_stream.Length; } }

        public override long Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        public override void Flush()
        {
            m_stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
