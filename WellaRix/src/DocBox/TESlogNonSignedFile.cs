using System.Security.Cryptography.X509Certificates;

namespace DocBox
{
	/// <summary>
	/// TESlogNonSignedFile
	/// </summary>
	internal class TESlogNonSignedFile : TFile
	{
		#region Public Variables
		
		#region TContent

		/// <summary>
		/// Content of TESlogNonSignedFile file.
		/// </summary>
		public class TContent
		{
			/// <summary>TESlogNonSignedFile content data.</summary>
			public byte[] Data;

			/// <summary>Location of XMLLint exec file location.</summary>
			public string XmlLintExecFile;

			/// <summary>E-Slog certificate</summary>
			public X509Certificate2 Certificate;
		}

		#endregion
		
		/// <summary>Content</summary>
		public TContent Content;

		#endregion

		#region Constructor & Destructor
		
		/// <summary>
		/// Constructor
		/// </summary>
		public TESlogNonSignedFile()
		{
			// Content is created empty; Data, XmlLintExecFile and Certificate stay null until a
			// caller assigns them.
			Content = new TContent();
		}
		
		#endregion
	}
}
