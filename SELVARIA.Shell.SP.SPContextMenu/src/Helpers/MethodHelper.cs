namespace SELVARIA.Shell.SP.SPContextMenu.Helpers {
	using System.Diagnostics;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Class MethodHelper.
	/// </summary>
	internal static class MethodHelper {
		/// <summary>
		/// Gets the name of the current method.
		/// </summary>
		/// <returns>System.String.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCurrentMethod() {
			var st = new StackTrace();
			// Frame 0 is this method, so frame 1 is its caller; NoInlining keeps this frame on the
			// stack so the index stays correct.
			var sf = st.GetFrame(1);

			return sf.GetMethod().Name;
		}
	}
}
