/*
 * Carries one snapshot of a file download as event data: the file name, bytes received, total
 * size, cancel and completion flags, and an optional exception. Both constructors set the same
 * five values, and the second also stores an error, so after the first constructor Error stays
 * null. Every property has a setter, so the snapshot can still be changed after it is built.
 */
using System;
using System.Net.Sockets;

namespace JalvaNor.Cobra.Core.Service {
	public class downloadProgressEventArgs : EventArgs {
		// Fields
		private bool _cancelled;
		private long _bytesDownloaded;
		private long _totalBytes;
		private bool _complete;
		private Exception _exception;
		/// <summary>
		/// Filename starts empty, but either constructor overwrites it with its argument, which may
		/// be null.
		/// </summary>
		private String _filename = string.Empty;

		public downloadProgressEventArgs(String filename, bool cancelled, long bytesDownloaded, long totalBytes, bool complete) : base() {
			_filename = filename;
			_cancelled = cancelled;
			_bytesDownloaded = bytesDownloaded;
			_totalBytes = totalBytes;
			_complete = complete;
		}

		public downloadProgressEventArgs(String filename, bool cancelled, long bytesDownloaded, long totalBytes, bool complete, Exception e) : base() {
			_filename = filename;
			_cancelled = cancelled;
			_bytesDownloaded = bytesDownloaded;
			_totalBytes = totalBytes;
			_complete = complete;
			_exception = e;
		}

		public String Filename { 
			get { return _filename; } 
			set { _filename = value; } 
		}

		public long BytesDownloaded { 
			get { return _bytesDownloaded; } 
			set { _bytesDownloaded = value;	}
		}
		
		public long TotalBytes { 
			get { return _totalBytes; } 
			set { _totalBytes = value; } 
		}
		
		public bool Cancelled { 
			get { return _cancelled; } 
			set { _cancelled = value; } 
		}
		
		public bool Complete { 
			get { return _complete; }
			set { _complete = value; } 
		}
		
		public Exception Error {
			get { return _exception; } 
			set { _exception = value; } 
		}
	}
}
