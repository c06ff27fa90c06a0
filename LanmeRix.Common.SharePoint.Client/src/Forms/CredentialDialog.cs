/*
 * Shows the Windows credential prompt through credui.dll and turns what the user enters into
 * managed credentials. ShowDialog calls the static GetCredentialsVistaAndUp, copies any returned
 * NetworkCredential into the public Credentials field, and maps the boolean result to OK or
 * Cancel. GetCredentialsVistaAndUp fills a CREDUI_INFO with the caption and message, calls the
 * prompt, and unpacks the returned buffer into user name, domain and password. The unmanaged
 * buffer from the prompt is freed in a finally block.
 */
using System;

using System.Security;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using uint32 = System.UInt32;
using BOOL = System.Boolean;
using HANDLE = System.IntPtr;
using HWND = System.IntPtr;
using LPBYTE = System.IntPtr;
using LPCWSTR = System.String;
using LPWSTR = System.String;
using PVOID = System.IntPtr;
using System.Text;
using LanmeRix.Common.SharePoint.Client;
using System.Net;

namespace LanmeRix.Common.SharePoint.Client.Forms {
	/// <summary>
	/// The CredDialog allows you to use the dialog standard to the Microsoft vista and later style for 
	/// connection dialogs.
	/// </summary>
	public class CredentialDialog : Component {

		public UserPass Credentials;

		[DllImport( "credui.dll", CharSet = CharSet.Auto )]
		static extern bool CredUnPackAuthenticationBuffer( int dwFlags,
			   IntPtr pAuthBuffer, uint cbAuthBuffer,
			   StringBuilder pszUserName, ref int pcchMaxUserName,
			   StringBuilder pszDomainName, ref int pcchMaxDomainame,
			   StringBuilder pszPassword, ref int pcchMaxPassword );


		[DllImport( "credui.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode )]
		public static extern CredUIReturnCodes CredUIPromptForWindowsCredentials(
			ref CREDUI_INFO pUiInfo,
			 uint32 dwAuthError,
			 ref uint32 pulAuthPackage,
			 HANDLE pvInAuthBuffer,
			 uint32 ulInAuthBufferSize,
			 out HANDLE ppvOutAuthBuffer,
			 out uint32 pulOutAuthBufferSize,
			 [MarshalAs( UnmanagedType.Bool )] ref bool pfSave,
			 CredUIWinFlags dwFlags );

		public DialogResult ShowDialog( string CaptionText, string MessageText ) {
			// The out argument always replaces this instance.
			var Creds = new NetworkCredential();
			var res = GetCredentialsVistaAndUp( CaptionText, MessageText, out Creds );
			// Creds is null after a cancel or a failed unpack, and in that case Credentials keeps
			// whatever value it had before.
			if (Creds != null)
				Credentials = new UserPass( Creds.UserName, Creds.SecurePassword, Creds.Password );
			if (res)
				return DialogResult.OK;
			else
				return DialogResult.Cancel;
		}

		public static bool GetCredentialsVistaAndUp(string CaptionText,  string MessageText, out NetworkCredential networkCredential )
		{
			CREDUI_INFO credui = new CREDUI_INFO();
			credui.pszCaptionText = CaptionText;
			credui.pszMessageText = MessageText;
			// The native call reads cbSize to know the struct's size, so it must be set before the
			// prompt is shown.
			credui.cbSize = Marshal.SizeOf( credui );
			uint authPackage = 0;
			HANDLE outCredBuffer = IntPtr.Zero;
			uint outCredSize;
			bool save = false;
			var flags = CredUIWinFlags.Generic;

			if( save )
				flags |= CredUIWinFlags.Checkbox;

			// Passing an auth error of 0 and no input buffer means the dialog opens with nothing
			// filled in.
			CredUIReturnCodes result = CredUIPromptForWindowsCredentials( ref credui, 0,
				ref authPackage, IntPtr.Zero, 0, out outCredBuffer, out outCredSize,
				ref save, flags );

			// Each capacity is 100 characters and is passed by ref, so the unpack call can
			// overwrite it.
			int defaultWindowsUsernameLimit = 100;
			int defaultWindowsDomainLimit = 100;
			int defaultWindowsPasswordLimit = 100;
			StringBuilder defaultWindowsUsername = new StringBuilder( defaultWindowsUsernameLimit );
			StringBuilder defaultWindowsPassword = new StringBuilder( defaultWindowsPasswordLimit );
			StringBuilder defaultWindowsDomain = new StringBuilder( defaultWindowsDomainLimit );

			// The credential starts as null, so cancel and failed-unpack paths leave it null.
			networkCredential = null;
			try
			{
				switch( result )
				{
					case CredUIReturnCodes.NO_ERROR:
						if( CredUnPackAuthenticationBuffer( 0, outCredBuffer, outCredSize,
							defaultWindowsUsername, ref defaultWindowsUsernameLimit,
							defaultWindowsDomain, ref defaultWindowsDomainLimit,
							defaultWindowsPassword, ref defaultWindowsPasswordLimit ) )
						{
							var netCredentials = new System.Net.NetworkCredential();
							netCredentials.UserName = defaultWindowsUsername.ToString();
							netCredentials.Password = defaultWindowsPassword.ToString();
							netCredentials.Domain = defaultWindowsDomain.ToString();
							networkCredential = netCredentials;
							return true;
						}
						// This is reached when unpacking fails, for example when a value is longer
						// than 100 characters, so the method returns true with a null credential.
						return true;
					case CredUIReturnCodes.ERROR_CANCELLED:
						return false;
					default:
						// Any other code, such as ERROR_INVALID_FLAGS (1004), throws; the finally
						// block still runs.
						throw new Exception( "cred exception" );
				}
			}
			finally
			{
				// The prompt allocates this buffer, and freeing it here covers every exit,
				// including the throw.
				if( outCredBuffer != IntPtr.Zero )
					Marshal.FreeCoTaskMem( outCredBuffer );
			}
		}
		#region Nested type: CREDUI_INFO

		//This structure is used to customize the dialog box that is displayed when collecting credentials.
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
		public struct CREDUI_INFO
		{
			public int cbSize;
			public IntPtr hwndParent;
			public string pszMessageText;
			public string pszCaptionText;
			public IntPtr hbmBanner;
		}

		#endregion

		#region Nested type: CredUIFlags

		/// <summary>
		/// Bit values that are OR-combined into the prompt's dwFlags argument; only Generic, plus
		/// Checkbox when save is true, are used here.
		/// </summary>
		[Flags]
		public enum CredUIWinFlags
		{
			Generic = 0x1,
			Checkbox = 0x2,
			AutoPackageOnly = 0x00000010,
			InCredOnly = 0x00000020,
			EnumerateAdmins = 0x100,
			EnumerateCurrentUser = 0x200,
			SecurePrompt = 0x1000,
			Pack32Wow = 0x10000000,
		}


		#endregion

		#region Nested type: CredUReturnCodes

		/// <summary>
		/// Win32 error codes returned by the prompt; only NO_ERROR and ERROR_CANCELLED get their
		/// own handling.
		/// </summary>
		public enum CredUIReturnCodes
		{
			NO_ERROR = 0,
			ERROR_CANCELLED = 1223, // The operation was canceled by the user.
			ERROR_NO_SUCH_LOGON_SESSION = 1312,//  The specified logon session does not exist. It may already have been terminated.
			ERROR_NOT_FOUND = 1168, // Element not found.
			ERROR_INVALID_ACCOUNT_NAME = 1315,// The specified account name is not valid.
			ERROR_INSUFFICIENT_BUFFER = 122,// The data area passed to a system call is too small.
			ERROR_INVALID_PARAMETER = 87,// The parameter is incorrect.
			ERROR_INVALID_FLAGS = 1004 // Unknown flags. 
		}
		#endregion

	}
}
