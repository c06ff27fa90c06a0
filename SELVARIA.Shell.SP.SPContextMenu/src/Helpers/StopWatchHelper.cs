namespace SELVARIA.Shell.SP.SPContextMenu.Helpers {
	using System;
	using System.Diagnostics;

	using SharpShell.Diagnostics;

	/// <summary>
	/// Class StopWatchHelper.
	/// </summary>
	public class StopWatchHelper : IDisposable {
		/// <summary>
		/// The stopwatch.
		/// </summary>
		private readonly Stopwatch _stopwatch = new Stopwatch();

		/// <summary>
		/// The callback
		/// </summary>
		private readonly Action<TimeSpan> _callback;

		/// <summary>
		/// The m name
		/// </summary>
		private String mName;

		/// <summary>
		/// Initializes a new instance of the <see cref="StopWatchHelper" /> class.
		/// </summary>
		public StopWatchHelper() : this("Unnamed") { }

		/// <summary>
		/// Initializes a new instance of the <see cref="StopWatchHelper"/> class.
		/// </summary>
		/// <param name="Name">The name.</param>
		public StopWatchHelper(String Name) {
			// A null name becomes "Unnamed", so every log line has a label.
			mName = Name ?? "Unnamed";
			// The timer starts before the start message is logged, so the time spent logging is
			// counted.
			_stopwatch.Start();
			Logging.Log(SharpShellHelper.AddDateTimeStap(mName + ": StopWtach Started"));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StopWatchHelper" /> class.
		/// </summary>
		/// <param name="callback">The callback.</param>
		public StopWatchHelper(Action<TimeSpan> callback) : this() {
			// this() runs first, so the timer is already running under the name "Unnamed" when the
			// callback is stored.
			_callback = callback;
		}

		/// <summary>
		/// Starts the specified callback.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>StopWatchHelper.</returns>
		public static StopWatchHelper Start(Action<TimeSpan> callback) {
			return new StopWatchHelper(callback);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			// The timer is stopped before logging, so the log line and the callback see the same
			// elapsed time.
			_stopwatch.Stop();
			Logging.Log(SharpShellHelper.AddDateTimeStap(String.Format("{0}: StopWtach Stopped, Time: {1}ms", mName, _stopwatch.ElapsedMilliseconds)));
			// The callback is optional; it receives the full-precision Result, while the log shows
			// whole milliseconds.
			_callback?.Invoke(Result);
		}

		/// <summary>
		/// Gets the result.
		/// </summary>
		/// <value>The result.</value>
		public TimeSpan Result {
			get {
				// Elapsed keeps sub-millisecond precision, while ElapsedMilliseconds truncates, so
				// 1.9 ms reads as 1.
				return _stopwatch.Elapsed;
			}
		}

		/// <summary>
		/// Gets the elapsed milliseconds.
		/// </summary>
		/// <value>The elapsed milliseconds.</value>
		public long ElapsedMilliseconds {
			get {
				return _stopwatch.ElapsedMilliseconds;
			}
		}

		/// <summary>
		/// Unlike SharpShellHelper.Debug, this writes to the log, with the prefix "DEBUG:" and the
		/// timer name.
		/// </summary>
		public void Debug(String message) {
			Logging.Log(SharpShellHelper.AddDateTimeStap("DEBUG: " + mName + " : " + message));
		}

		public void Log(String message) {
			Logging.Log(SharpShellHelper.AddDateTimeStap(mName + " : " + message));
		}
	}
}
