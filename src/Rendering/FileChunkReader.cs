using System;
using System.IO;
using Core;

namespace Rendering {
    /**
     * 
     * Reads a whole file asynchronously into a buffer.
     * 
     */
    internal class FileChunkReader : IBlob {
        private System.IO.FileStream stream;
		private byte[] buffer;
		private volatile bool loaded;
		
        /// <summary>
        /// Reads the whole file in one asynchronous call into a buffer the size of the file.
        /// </summary>
        internal FileChunkReader(string fileName) {
            stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
            buffer = new byte[stream.Length];
			stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(OnReadCompleted), null);
		}



        /// <summary>
        /// Runs on a thread-pool thread. EndRead is not called; loaded is volatile, so a poller
        /// on another thread sees it set after the buffer is filled.
        /// </summary>
        private void OnReadCompleted(IAsyncResult ar) {
			if(stream != null) stream.Close();
			loaded = true;
		}
		
		public bool IsLoaded {get {return(loaded);}}
		/// <summary>
		/// Returns null until the read completes, so callers must check IsLoaded first.
		/// </summary>
		public byte[] Data {get {return(loaded ? buffer : null);}}
		
		public void Release() {}
		
		public void Reset() {if(stream != null) stream.Close(); loaded = false;}
    }
}
